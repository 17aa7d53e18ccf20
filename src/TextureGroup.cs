// Textures loaded together and let go together (MenuArtSet); cwr is Release.
internal abstract class TextureGroup
{
	internal abstract void Release();

	internal void cwr()
	{
		this.Release();
	}
}
