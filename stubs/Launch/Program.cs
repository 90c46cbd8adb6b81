// Stand-in for the Android host's launch of the app: it creates MainActivity, calls OnCreate, and keeps
// the process alive until the app exits. Set CALBEVEX_API to point the app at the content server.
using System.Threading;

new CALBEVEX.Mobile.Droid.MainActivity().PerformCreate(null);
Thread.Sleep(Timeout.Infinite);
