namespace Common.com485
{
    /// <summary>
    /// A value that a BYTEARR register is written from: the bytes, low byte of each register first.
    /// </summary>
    public interface ByteArrayRetreive
    {
        byte[] getByteArray();
    }
}
