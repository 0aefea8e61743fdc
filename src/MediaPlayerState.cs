// Hidden comes first: an unset state means the player is not shown.
public enum MediaPlayerState
{
    Hidden,
    Minimised,
    Maximised,
    Transitioning
}
