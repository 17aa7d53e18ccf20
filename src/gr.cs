// Textures loaded together and let go together (MenuArtSet); cwr is Release.
internal abstract class gr
{
	internal abstract void Release();

	internal void cwr()
	{
		this.Release();
	}
}
