// CourtFlagKind is the other name the code uses for bn.
global using CourtFlagKind = bn;
