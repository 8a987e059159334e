// Stand-in for the Mech3DotNet library: one interpreter script, its command lines in order.
using System.Collections.Generic;

namespace Mech3DotNet.Json
{
	public class InterpreterScript
	{
		public string name;
		public List<string> lines;
	}
}
