using System;
using System.Globalization;
using System.Threading;
using TelviTec.FusionView.UILogic;
using TelviTec.FusionView.UISupport;
using TelviTec.WebServiceProxy;
using Xunit;

namespace FusionView.Tests.Support
{
    public class MovieTests
    {
        static readonly DateTime T0 = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
        static readonly ServerViqID Camera = ServerViqID.CreateFromShortCameraIdString("001f9200020a");

        // A movie given its reels as receiveReels prepares them (their urls are not registered:
        // StreamManager needs the main window). It overrides nothing: Mono can't set up an override
        // beside Movie's WPF Geometry member. Positions stay out of the reel edges' red zones and
        // the gaps, whose requests go through WPF's DispatcherTimer.
        class ReelMovie : Movie
        {
            public ReelMovie() : base(Camera, T0, T0, T0.AddHours(1), false) { }
            public void Load(params Reel[] reels)
            {
                roundReelTimeDown(reels);
                _segment = weedOutReels(reels);
                mayThrowAwayExtraReels();
                mayCorrectStartTime();
            }
        }

        static Reel reel(double from, double to, string url)
        {
            return new Reel(T0.AddSeconds(from), T0.AddSeconds(to), url);
        }

        // Reels a [0, 600), b [601, 1200) right after it, c [1500, 2400) after a 300 s gap.
        static ReelMovie threeReels()
        {
            var movie = new ReelMovie();
            movie.Load(reel(0, 600, "a"), reel(601, 1200.7, "b"), reel(1500, 2400, "c"));
            return movie;
        }

        [Fact]
        public void PositionFindsTheReelAndItsAdjacentNeighbours()
        {
            ReelMovie movie = threeReels();
            movie.WatchMovie(900);
            Assert.Equal("b", movie.CurrentReel.Url);
            Assert.Equal("a", movie.PriorAdjacentReel.Url);
            Assert.Null(movie.NextAdjacentReel);
            // b's end was rounded down to 1200: 300 s left, at double speed 150 s of clock.
            movie.SpeedScale = 2;
            Assert.Equal(150.0, movie.ClockSecondsTillEdgeOfReel, 3);
            movie.SpeedScale = -1;
            Assert.Equal(299.0, movie.ClockSecondsTillEdgeOfReel, 3);
            // The player's reel list: offsets from the first reel, the last one to the movie's end,
            // written with a decimal point whatever the user's culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("a,0.000,600.000;b,601.000,1200.000;c,1500.000,3600.000", movie.GetReelString());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SkippingJumpsOverTheGapAndStopsAtTheEnds()
        {
            ReelMovie movie = threeReels();
            movie.WatchMovie(900);
            Assert.True(movie.SkipToNextGoodReel(false));
            Assert.Equal("c", movie.CurrentReel.Url);
            Assert.Equal(T0.AddSeconds(1500), movie.CurrentTime);

            movie.SpeedScale = -1;
            Assert.True(movie.SkipToNextGoodReel(false));
            Assert.Equal("b", movie.CurrentReel.Url);
            Assert.Equal(T0.AddSeconds(1200), movie.CurrentTime);

            movie.SpeedScale = 1;
            movie.WatchMovie(2000);
            Assert.False(movie.SkipToNextGoodReel(false));
            Assert.True(movie.TheEnd);
            Assert.Equal(movie.EndTime, movie.CurrentTime);
        }

        [Fact]
        public void FactoryBuildsAHistoricalMovieOfTheSpan()
        {
            Movie movie = MovieFactory.CreateHistorical(Camera, T0.AddSeconds(3), T0, T0.AddMinutes(10));
            Assert.IsType<Movie>(movie);
            Assert.False(movie.IsAlarm);
            Assert.Equal(600.0, movie.MovieDuration);
            Assert.Equal(T0.AddSeconds(603), movie.CameraEndTime);
            var channel = new ServerViqID { containerId = "001f9200020a", channelId = "1" };
            Assert.IsType<RangeHeaderMovie>(MovieFactory.CreateHistorical(channel, T0, T0, T0.AddMinutes(10)));
            Assert.Null(MovieFactory.CreateHistorical(null, T0, T0, T0.AddMinutes(10)));
        }
    }
}
