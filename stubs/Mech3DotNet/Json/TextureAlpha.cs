// Stand-in for the Mech3DotNet library: how a texture uses alpha.
namespace Mech3DotNet.Json
{
	public enum TextureAlpha
	{
		None,
		Simple,
		Full,
	}
}
