namespace GamePrefs
{
    // Sent as a number in the host's "GameMode" player data.
    public enum GameMode
    {
        PvE,
        PvP,
        Team,
        Mission,
        Raid
    }

    // The settings of one game mode, set in the inspector.
    [System.Serializable]
    public class Mode
    {
    }
}
