// A node of the game's doubly linked lists (CommentList): ini sections and entries, menus, tournaments,
// vertices of the mesh reducer.
internal class ListNode
{
	internal ListNode m_Next;

	internal ListNode m_Prev;

	internal ListNode Next
	{
		get { return this.m_Next; }
	}

	internal ListNode Previous
	{
		get { return this.m_Prev; }
	}

	internal ListNode Link
	{
		get { return this.m_Next; }
		set { this.m_Next = value; }
	}

	internal ListNode ggp
	{
		get { return this.m_Next; }
	}

	internal ListNode ggq
	{
		get { return this.m_Next; }
	}

	// Appends this node to the end of the list that starts at head (a category and, after it, its
	// tournaments, which LoadCategories empties before LoadTour links them again).
	internal void ckw(ListNode head)
	{
		ListNode last = head;
		while (last.m_Next != null)
		{
			last = last.m_Next;
		}
		last.m_Next = this;
		this.m_Prev = last;
		this.m_Next = null;
	}
}
