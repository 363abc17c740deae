/*
 * Gives parsers a growable character buffer rented from the shared ArrayPool, which they fill one
 * character at a time and drain as strings. Dispose returns the buffer to the pool.
 */
using System.Buffers;

namespace DalbeVia.iCalendar.Serialization.Parsing;

public abstract class AbstractParser : IDisposable
{
    protected char[] _buffer = ArrayPool<char>.Shared.Rent(512);
    protected int _bufferPos = 0;

    protected void WriteCharToBuffer(char ch)
    {
        // When the buffer is full it grows to twice the rented length, e.g. 512 to 1024, copying
        // the old contents before returning the old array.
        if (_bufferPos == _buffer.Length)
        {
            var old = _buffer;
            _buffer = ArrayPool<char>.Shared.Rent(_buffer.Length * 2);
            Array.Copy(old, _buffer, old.Length);
            ArrayPool<char>.Shared.Return(old);
        }

        _buffer[_bufferPos] = ch;
        _bufferPos++;
    }
    
    protected string ExtractBuffer()
    {
        var length = _bufferPos;
        _bufferPos = 0;
        return new string(_buffer, 0, length);
    }

    public virtual void Dispose()
    {
        ArrayPool<char>.Shared.Return(_buffer);
    }
}
