// ct is the other name the code uses for AnimState2.
global using ct = AnimState2;
