// What a script value may refer to besides Config and a text of its own (NumericOutput.Link).
internal abstract class ValueReference
{
	// Another item of the same menu (@Item): ItemParams is that item's value list, so that a command writes
	// the value the item shows (ItemParams.dmu(x, -1)).
	internal sealed class FilterSink : ValueReference
	{
		private readonly CMenu m_Menu;

		private readonly string m_Item;

		// The list used while the item cannot be found: its writes go nowhere.
		private readonly ScriptHost.ArgList m_Detached = new ScriptHost.ArgList(0);

		internal FilterSink(CMenu menu, string item)
		{
			this.m_Menu = menu;
			this.m_Item = item;
		}

		internal ScriptHost.ArgList ItemParams
		{
			get
			{
				ScriptHost host = this.m_Menu.FindItem(this.m_Item);
				return (host != null) ? host.Params : this.m_Detached;
			}
		}
	}
}
