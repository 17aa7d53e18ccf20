// The list that holds ListNodes in order: the sections of an ini file, the entries of a section, the
// asset bundle chain, the mesh reducer's cost queue.
internal class CommentList
{
	internal ListNode m_First;

	internal ListNode m_Last;

	private int m_Count;

	internal ListNode ggr
	{
		get { return this.m_First; }
	}

	internal int ggs
	{
		get { return this.m_Count; }
	}

	internal int Count()
	{
		return this.m_Count;
	}

	internal int clc()
	{
		return this.Count();
	}

	internal void Add(ListNode node)
	{
		this.InsertAfter(node, this.m_Last);
	}

	// A null "after" puts the node first.
	internal void InsertAfter(ListNode node, ListNode after)
	{
		node.m_Prev = after;
		node.m_Next = (after != null) ? after.m_Next : this.m_First;
		if (node.m_Next != null)
		{
			node.m_Next.m_Prev = node;
		}
		else
		{
			this.m_Last = node;
		}
		if (after != null)
		{
			after.m_Next = node;
		}
		else
		{
			this.m_First = node;
		}
		this.m_Count++;
	}

	internal void InsertBefore(ListNode node, ListNode before)
	{
		this.InsertAfter(node, (before != null) ? before.m_Prev : this.m_Last);
	}

	internal void Remove(ListNode node)
	{
		if (node.m_Prev != null)
		{
			node.m_Prev.m_Next = node.m_Next;
		}
		else
		{
			this.m_First = node.m_Next;
		}
		if (node.m_Next != null)
		{
			node.m_Next.m_Prev = node.m_Prev;
		}
		else
		{
			this.m_Last = node.m_Prev;
		}
		node.m_Next = node.m_Prev = null;
		this.m_Count--;
	}
}
