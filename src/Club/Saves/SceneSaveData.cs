namespace Club.Saves
{
    /// <summary>
    /// What the menu hands to the game scene in SceneData slot 150: the save's name and its game
    /// data, null for a new game.
    /// </summary>
    public struct SceneSaveData
    {
        public string name;
        public string data;
    }
}
