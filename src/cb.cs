// cb is the other name the code uses for Effect.
global using cb = Effect;
