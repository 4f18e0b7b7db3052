/// <summary>
/// Sentence ids of interaction prompts that belong to one object.
/// </summary>
public static class SpecificControl
{
    /// <summary>
    /// "Выберите колонку": the prompt on the gas station's refueller.
    /// </summary>
    public const int Control_1 = 1701;
}
