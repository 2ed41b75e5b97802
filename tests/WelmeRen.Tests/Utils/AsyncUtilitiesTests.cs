/*
 * Checks FileAsync text and byte round trips, and the ordering and cancellation rules of
 * AsyncProducerConsumerCollection. Each test uses its own file or collection, and the temporary
 * file is deleted even when an assertion fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Async;
using System.Threading.Tasks;
using Xunit;

namespace WelmeRen.Tests.Utils
{
    public class AsyncUtilitiesTests
    {
        [Fact]
        public void FileAsyncWritesAndReadsTextAndBytes()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Three-byte characters across the 8 KB buffer ends must decode whole.
                string text = "ab" + new string('\u20AC', 6000);
                FileAsync.WriteAllText(path, text).Wait();
                Assert.Equal(text, FileAsync.ReadAllText(path).Result);

                // A shorter write leaves nothing of the longer file behind.
                FileAsync.WriteAllBytes(path, new byte[] { 1, 2, 3 }).Wait();
                Assert.Equal(new byte[] { 1, 2, 3 }, FileAsync.ReadAllBytes(path).Result);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ATakeWaitsForItsItemAndItemsComeInOrder()
        {
            var collection = new AsyncProducerConsumerCollection<int>();
            // Takes made before any item wait in order: the first Add completes the first take,
            // and the second Add completes the second.
            Task<int> first = collection.Take();
            Task<int> second = collection.Take();
            Assert.False(first.IsCompleted);
            collection.Add(1);
            collection.Add(2);
            // No take is waiting for the third item, so it stays queued and Count is 1.
            collection.Add(3);
            Assert.Equal(1, first.Result);
            Assert.Equal(2, second.Result);
            Assert.Equal(1, collection.Count);
            Assert.Equal(3, collection.Take().Result);
        }

        [Fact]
        public void DisposeCancelsAPendingTake()
        {
            var collection = new AsyncProducerConsumerCollection<string>();
            Task<string> take = collection.Take();
            // Dispose cancels the take still waiting, and Wait reports the cancellation wrapped in
            // an AggregateException.
            collection.Dispose();
            Assert.Throws<AggregateException>(() => take.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(take.IsCanceled);
        }
    }
}
