// Playing hand of a player model, the sign of talent 30 (PlayerController.Modifiers[FrictionDamp])
// as stored when the model was last built.
internal enum PlayingHand
{
}
