namespace LOC
{
    /// <summary>
    /// The cameras RABBIT registers. Every Tetracam model comes first, so that
    /// Camera &lt;= MCA holds for each of them.
    /// </summary>
    public enum MultiSpectralCamera
    {
        MCA_4,
        MCA_6,
        MCA_12,
        /// <summary>
        /// MCA shares MCA_12's value, the last Tetracam model, so Camera &lt;= MCA picks out
        /// exactly the Tetracams.
        /// </summary>
        MCA = MCA_12,
        RedEdge,
        ALTUM,
        Sentera,
        SEQUOIA,
        Sequoia = SEQUOIA,
        WV,
        S2,
        FLIR_DUO_PRO_R,
        FLIR = FLIR_DUO_PRO_R,
    }
}
