namespace Welmelio.Pgn
{
    /// <summary>
    /// Makes PGN objects from a PGN number and its data.
    /// </summary>
    public static class PgnFactory
    {
        /// <summary>
        /// Returns the PGN holding that number and data.
        /// </summary>
        /// <param name="pgn">The PGN number</param>
        /// <param name="data">The data bytes</param>
        public static IPgn GetPgnAndParse(uint pgn, byte[] data)
        {
            return new RawPgn(pgn, data);
        }
    }
}
