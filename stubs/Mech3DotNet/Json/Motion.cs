// Stand-in for the Mech3DotNet library: motion data (parts of per-frame translation and rotation).
using System.Collections.Generic;

namespace Mech3DotNet.Json
{
	public class Motion<TV3, TQ>
	{
		public List<MotionPart<TV3, TQ>> parts;
	}

	public class MotionPart<TV3, TQ>
	{
		public string name;
		public List<MotionFrame<TV3, TQ>> frames;
	}

	public class MotionFrame<TV3, TQ>
	{
		public TV3 translation;
		public TQ rotation;
	}
}
