// A text of the text table kept by its key (Localizer.Load, Localizer2.dnt): it reads in the current
// language each time it is asked for.
internal class CoachCenter
{
	internal readonly string Key;

	internal CoachCenter(string key)
	{
		this.Key = key;
	}

	internal string GetText(bool upper)
	{
		string text = Localizer.Translate(this.Key, true, false);
		return upper ? text.ToUpperInvariant() : text;
	}

	internal string GetName(bool upper)
	{
		return this.GetText(upper);
	}

	internal string GetLabel(bool upper = false)
	{
		return this.GetText(upper);
	}

	internal string dnn(bool upper)
	{
		return this.GetText(upper);
	}
}
