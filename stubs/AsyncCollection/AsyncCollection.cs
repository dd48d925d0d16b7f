// Stand-in for the AsyncCollection package, which is not served here: a queue over System.Threading.Channels.
using System.Threading.Channels;

namespace AsyncCollection
{
    public class AsyncCollection<T>
    {
        readonly Channel<T> channel = Channel.CreateUnbounded<T>();
        public void Add(T item) => channel.Writer.TryWrite(item);
        public void CompleteAdding() => channel.Writer.TryComplete();
        // false once adding has ended and every item is taken
        public Task<bool> OutputAvailableAsync() => channel.Reader.WaitToReadAsync().AsTask();
        public Task<T> TakeAsync() => channel.Reader.ReadAsync().AsTask();
    }
}
