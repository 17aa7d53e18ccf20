// Money columns of CoachState.PlayerState.Counters[row, column] (13 columns, 12 the weekly spending
// total). Column 0 is prize money, 1 taxes, 3 sponsor income and 5 the coach's share; Income is the
// only charge that stays out of the total. Food must be 11 (last week's food spending is read back).
internal enum ActionType
{
	BankCharges = 1,
	Income = 2,
	ewx = Income,		// pay for coaching another player
	Withdrawal = 4,
	Staff = 6,
	ewv = Staff,		// coach wage
	Flight = 7,
	Hotel = 8,
	Equipment = 9,
	BasicNeeds = 10,
	Food = 11,
}
