namespace LetItGrow.Farming
{
    /// <summary>
    /// The outline of a Scarecrow's field. Stored on the Scarecrow's ZDO as an int under
    /// "lig_shape", so the numbers must never change.
    /// </summary>
    public enum FarmShape
    {
        Circle = 0,
        Square,
        Rectangle
    }
}
