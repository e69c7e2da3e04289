/*
 * Tests two helpers. HttpResponse splits a status line and header lines into a version, code,
 * message and a header lookup. AgeKeeper reports whether more than a given number of milliseconds
 * has passed since it was made or last touched.
 */
using System.Threading;
using NorreMex.App.ElteLin;
using NorreMex.App.ElteLin.HPProxy;
using Xunit;

namespace HPTools.Tests
{
    public class ElteLinTests
    {
        [Fact]
        public void HttpResponseReadsTheStatusLineAndHeaders()
        {
            HttpResponse response = new HttpResponse(new[] {
                "HTTP/1.1 404 Not Found", "Content-Type:  text/html ", "X-Seen: first", "x-seen: last", "NoColonLine" });
            Assert.Equal("HTTP/1.1", response.GetResponseVersion());
            Assert.Equal("404", response.GetResponseCode());
            Assert.Equal("Not Found", response.GetResponseCodeMessage());
            // Header names match whatever their case, and values come back with the spaces around
            // them removed.
            Assert.Equal("text/html", response.GetHeaderValue("CONTENT-TYPE"));
            // Of two header lines whose names differ only in case, the later value is the one
            // returned.
            Assert.Equal("last", response.GetHeaderValue("X-SEEN"));
            Assert.Equal("", response.GetHeaderValue("NoColonLine"));
            Assert.Equal(3, response.GetHeaderValues().Count);
        }

        [Fact]
        public void AgeKeeperExpiresOnceTheAgeHasPassedAndTouchMakesItYoung()
        {
            AgeKeeper keeper = new AgeKeeper();
            Assert.False(keeper.IsExpired(10000));
            Thread.Sleep(60);
            // After 60 ms of sleep the 40 ms age has passed; Touch then restarts the count.
            Assert.True(keeper.IsExpired(40));
            keeper.Touch();
            Assert.False(keeper.IsExpired(40));
        }
    }
}
