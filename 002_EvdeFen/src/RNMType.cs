namespace EvdeFen
{
    /// <summary>
    /// How SpringSystem2D.Render draws the nodes: None draws none, Color draws large circles.
    /// </summary>
    public enum RNMType
    {
        None,
        Color
    }
}
