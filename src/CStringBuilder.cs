using System.Text;

// A text built piece by piece with +=, without copying the whole text at every step.
internal class CStringBuilder
{
	private readonly StringBuilder m_Text = new StringBuilder();

	public static CStringBuilder operator +(CStringBuilder builder, string text)
	{
		builder.m_Text.Append(text);
		return builder;
	}

	public override string ToString()
	{
		return this.m_Text.ToString();
	}
}
