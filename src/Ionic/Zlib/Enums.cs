namespace Ionic.Zlib
{
    /// <summary>
    /// Picks the wrapper format around the compressed data: zlib header, raw deflate, or gzip.
    /// </summary>
    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952
    }

    internal enum BlockState
    {
        NeedMore,      // block not completed, need more input or more output
        BlockDone,     // block flush performed
        FinishStarted, // finish started, need only more output at next deflate
        FinishDone     // finish done, accept no more input or output
    };

    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

    public enum CompressionMode
    {
        Compress,
        Decompress,
    }

    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }

    /// <summary>
    /// Explicit values keep each member's number fixed even if members are reordered.
    /// </summary>
    public enum CompressionStrategy
    {
        Default = 0x0,
        Filtered = 0x1,
        HuffmanOnly = 0x2,
    }
}
