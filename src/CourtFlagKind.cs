// CourtFlagKind is the other name the code uses for ReplayStopFlags.
global using CourtFlagKind = ReplayStopFlags;
