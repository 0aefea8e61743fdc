// Stored in PlayerPrefs by name under "player.repeat".
public enum RepeatState
{
    RepeatNone,
    RepeatAll,
    RepeatOne
}
