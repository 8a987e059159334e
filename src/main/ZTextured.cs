public class ZTextured
{
	//lower-case name without extension
	public string texture;
	public int unk32;
	public int flag;
	public int pointer;
	public ZTexture ztManifest;
}
