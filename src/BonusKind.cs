// Bits of TournamentScheduler.BonusMask that a BonusRange applies to.
[System.Flags]
internal enum BonusKind
{
}
