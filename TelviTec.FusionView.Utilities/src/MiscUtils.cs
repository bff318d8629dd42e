using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Win32;
using TelviTec.FusionView.Resources;

namespace TelviTec.FusionView.Utilities
{
	public static class MiscUtils
	{
		public delegate void ParameterlessDelegate();
		public delegate bool ProgressDelegate();

		public static DateTime ViewStartTime = DateTime.Now;

		// If the authentication screen pops up, then the splash screen was showing at that time
		// and won't go away.  This is a fix.
		private static bool _checkSplashScreen = true;

		public enum WindowPosition
		{
			TopLeft = 0,
			TopMiddle,
			TopRight,
			CenterLeft,
			Center,
			CenterRight,
			BottomLeft,
			BottomMiddle,
			BottomRight
		}
		
		private static string localIPAddress = null;
		
		private const int WM_CLOSE = 0x0010;

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr FindWindow(string className, string windowName);

		private static GenericEventHandler _stopDelegate = null;
		private static GenericEventHandler _restartViewDelegate = null;
		private static readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
		private static readonly Dictionary<string, RareDelegator> _rareDelegates = new Dictionary<string, RareDelegator>();

		public static int InstanceID = 0;

		public static Window ApplicationWindow
		{
			get { return Application.Current.MainWindow; }
		}

		public static bool IsMasterProcess { get { return InstanceID == 0; } }

		private static string _masterSessionId;
		public static string MasterSessionID
		{
			get { return _masterSessionId; }
			set { _masterSessionId = value; }
		}

	    public static SolidColorBrush OurHighlightBrush
		{
			get 
			{ 
				if (Application.Current != null)
					return Application.Current.Resources["ViqHighlightBrush"] as SolidColorBrush;
				return SystemColors.HighlightBrush; // Should never use this except in weird or test situations.
			}
		}


		/// <summary>
		/// Packs the first three dot-separated parts into one comparable number, each clamped to
		/// 65535, with the first part shifted 32 bits, the second 16 and the third 0. Parts after
		/// the third are ignored. Any part that isn't an unsigned integer makes the whole result 0.
		/// Example: "2.5.13" gives (2&lt;&lt;32) + (5&lt;&lt;16) + 13 = 8590262285. Null or empty
		/// input gives 0.
		/// </summary>
		public static long ParseEssentialVersion(string version)
		{
			long result = 0;
			if (!string.IsNullOrEmpty(version))
			{
				string[] versionBits = version.Split('.');
				if (versionBits != null && versionBits.Length > 0)
				{
					// The shift for part i is 16*(2-i), so part 0 moves 32 bits, part 1 moves 16
					// and part 2 stays in place.
					for (int i = 0; (i < versionBits.Length && i < 3); ++i)
					{
						UInt32 tempValue = 0;
						if (!UInt32.TryParse(versionBits[i], out tempValue))
						{
							// Reset rather than keep the parts already parsed, so a bad part never
							// yields a partial version.
							result = 0;
							break;
						}
						if (tempValue > 0xFFFF)
							tempValue = 0xFFFF;
						long asLong = (long)tempValue;
						// 0: major = 48 bits, 1: minor = 32 bits, 2: revision = 16 bits
						asLong = (asLong << (16 * (2 - i)));
						result += asLong;
					}
				}
			}
			return result;
		}
		
		public static void CheckGUI()
		{
			if (DebugIni.LogDebug)
				if (Util.IsInvokeRequired)
				{
				}
		}
		
		public static void CheckNotInGuiThread()
		{
		}

		/// <summary>
		/// Reverses the byte order of a 32-bit word. Example: 0x11223344 becomes 0x44332211.
		/// </summary>
		public static uint Reendian(uint fullword)
		{
			uint result = 0;
			
			result |= ((fullword & 0xFF000000) >> 24);
			result |= ((fullword & 0x00FF0000) >> 8);
			result |= ((fullword & 0x0000FF00) << 8);
			result |= ((fullword & 0x000000FF) << 24);

			return result;
		}

		/** Return the first found non-loopback IP adddress as a string. */
		public static string GetLocalIPAddress()
		{
			// The address is cached after the first success. If no IPv4 address is found, it stays
			// null and the lookup runs again on the next call.
			if (localIPAddress != null)
			{
				return localIPAddress;
			}

			try
			{
				// This only obtains the first IP address of the local machine as it scans the name list. 
				// If there are other NICs (Network Interface Connections), then we may need an apporach which
				// looks at bound interface etc.
				string sHostName = Dns.GetHostName();
				IPAddress[] myHostIP = Dns.GetHostAddresses(sHostName);
				foreach (IPAddress tempIP in myHostIP)
				{
					// Only IPv4 addresses are accepted, and the first one in the list wins.
					if (tempIP.AddressFamily == AddressFamily.InterNetwork)
					{
						localIPAddress = tempIP.ToString();
						Logger.Assert(localIPAddress != "");
						break;
					}
				}
			}
			catch (SocketException e)
			{
				Logger.GetInstance().WriteError("Cannot obtain local IP address: " + e.Message);
				// Nothing is cached on a socket error, so a later call tries again.
				return null;
			}

			return localIPAddress;
		}

		/* Note this is not a sort-based comparison, so it doesn't catch different duplications between the two lists. */
		public static bool CompareUnsortedStringArrays(string[] array1, string[] array2, bool ignoreCase)
		{
			if (array1 == null && array2 == null)
				return true;
			if (array1 == null || array2 == null)
				return false;

			if (array1.Length != array2.Length)
				return false;

			foreach (string txt1 in array1)
			{
				bool foundMatch = false;
				foreach (string txt2 in array2)
				{
					if (String.Compare(txt1, txt2, ignoreCase) == 0)
						foundMatch = true;
				}
				if (!foundMatch)
					return false;
			}
			return true;
		}

		/** Assumes both a and b are sorted. */
		public static bool EqualSortedIntArrays(int[] a, int[] b)
		{
			if (a == b)
				return true;
			if (a == null || b == null)
				return false;
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
					return false;
			}
			return true;
		}

		/** Builds a new array combining the input arrays. Each input array may be empty/null. */
		public static T[] ConcatenateArrays<T>(T[] array1, T[] array2)
		{
			// Both results are copies and never the caller's array. Both inputs null or empty give
			// null when array1 is null.
			if (array2 == null || array2.Length == 0)
				return (array1 == null) ? null : (array1.Clone() as T[]);

			if (array1 == null)
				return array2.Clone() as T[];

			T[] concatenatedArray = new T[array1.Length + array2.Length];
			array1.CopyTo(concatenatedArray, 0);
			array2.CopyTo(concatenatedArray, array1.Length);
			return concatenatedArray;
		}

		/// <summary>
		/// Pushes a nested dispatcher frame that ends only when a Background-priority callback
		/// runs. Every queued operation of higher priority, including layout and input, is
		/// processed first. It has to be called on a thread that owns a dispatcher.
		/// </summary>
		public static void DoEvents()
		{
			// Helpful links: http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.pushframe.aspx

			DispatcherFrame frame = new DispatcherFrame();
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrames), frame);
			Dispatcher.PushFrame(frame);
		}


		public static object ExitFrames(object f)
		{
			((DispatcherFrame)f).Continue = false;
			return null;
		}

		public static Window GetActiveWindow()
		{
			Window activeWindow = null;
			WindowCollection windows = Application.Current.Windows;
			if (windows != null)
			{
				foreach (Window window in windows)
				{
					if (window.IsActive)
					{
						activeWindow = window;
						break;
					}
				}
			}
			return activeWindow;
		}

		/// <summary>
		/// Computes the window's place relative to the owner's bounds, or to the screen work area
		/// when there is no owner. The result is clamped to be non-negative. It is kept inside the
		/// work area only when there is no owner.
		/// </summary>
		public static Rect PrepareRectToPositionWindow(Window window, WindowPosition position, Window owner)
		{
			// Uses the window's Width and Height, not its actual size, so these must already be
			// set.
			Rect windowRect = new Rect(0, 0, window.Width, window.Height); // Note this is relative to the completed window
			// Real work area for whole screen:
			Rect screen = SystemParameters.WorkArea;
			Rect ownerRect;
			double left = 0;
			double top = 0;
		
			// Real work area for owner window:
			if (owner == null)
				ownerRect = screen;
			else
			{
				ownerRect = new Rect(owner.Left, owner.Top, owner.ActualWidth, owner.ActualHeight);
				if (ownerRect.Width < 0 || ownerRect.Width == Double.NaN)
					ownerRect.Width = owner.Width;
				if (ownerRect.Height < 0 || ownerRect.Height == Double.NaN)
					ownerRect.Height = owner.Height;
			}

			switch (position)
			{
				case WindowPosition.TopLeft:
					left = ownerRect.Left;
					top = ownerRect.Top;
					break;
				case WindowPosition.TopMiddle:
					left = ownerRect.Left + (ownerRect.Width - window.Width) / 2;
					top = ownerRect.Top;
					break;
				case WindowPosition.TopRight:
					left = ownerRect.Right - window.Width - window.BorderThickness.Right;
					top = ownerRect.Top;
					break;
				case WindowPosition.CenterLeft:
					left = ownerRect.Left;
					top = ownerRect.Top + (ownerRect.Height - window.Height) / 2;
					break;
				case WindowPosition.Center:
					left = ownerRect.Left + (ownerRect.Width - window.Width) / 2;
					top = ownerRect.Top + (ownerRect.Height - window.Height) / 2;
					break;
				case WindowPosition.CenterRight:
					left = ownerRect.Right - window.Width - window.BorderThickness.Right;
					top = ownerRect.Top + (ownerRect.Height - window.Height) / 2;
					break;
				case WindowPosition.BottomLeft:
					left = ownerRect.Left;
					top = ownerRect.Bottom - window.Height - window.BorderThickness.Bottom;
					break;
				case WindowPosition.BottomMiddle:
					left = ownerRect.Left + (ownerRect.Width - window.Width) / 2;
					top = ownerRect.Bottom - window.Height - window.BorderThickness.Bottom;
					break;
				case WindowPosition.BottomRight:
					left = ownerRect.Right - window.Width - window.BorderThickness.Right;
					top = ownerRect.Bottom - window.Height - window.BorderThickness.Bottom;
					break;
			}

			// Prevents negative coordinates, for example when the window is wider than the owner
			// and is centred on it.
			left = Math.Max(left, 0);
			top = Math.Max(top, 0);

			if (owner == null)
			{
				// A window larger than the work area is pinned to 0 so its top-left stays
				// reachable. Otherwise it is pulled back so that its right and bottom edges stay
				// inside the work area.
				if (windowRect.Width <= screen.Width)
					left = Math.Min(left, screen.Right - window.Width);
				else
					left = 0;

				if (windowRect.Height <= screen.Height)
					top = Math.Min(top, screen.Bottom - window.Height);
				else
					top = 0;
			}

			windowRect.X = left;
			windowRect.Y = top;
			
			return windowRect;
		}

		public static void PositionWindow(Window window, WindowPosition position, Window owner)
		{
			Rect rectToPositionWindow = PrepareRectToPositionWindow(window, position, owner);

			window.Left = rectToPositionWindow.Left;
			window.Top = rectToPositionWindow.Top;
		}

		public static double TextHeight(string text, double maxTextWidth, double fontSize)
		{
			var formattedText = new FormattedText(
				text,
				CultureInfo.GetCultureInfo("en-us"),
				System.Windows.FlowDirection.LeftToRight,
				new Typeface(UIText.Get("ComparisonFontFamily")),
				fontSize,
				System.Windows.Media.Brushes.Black);

			formattedText.MaxTextWidth = maxTextWidth;

			double textHeight = formattedText.Height;
			// The 1.5 factor overstates the height on purpose. CutStringToFit relies on this
			// margin.
			textHeight *= 1.5; // Add a little extra bit of space for descenders

			return textHeight;
		}

		/** 
		 * Note that the last characters are assumed to be punctuation; it's easy to tell when text
		 * is truncated in the middle of a word, but a glance at punctuation is more reassuring. */
		public static string CutStringToFit(string text, double textWidth, double textHeight, double fontSize)
		{
			double heightWithText = TextHeight(text, textWidth, fontSize);
			double textRatio = heightWithText / textHeight;
			string textToShow = text;

			if (textRatio > 1)
			{
				int numCharsToShow = (int)(text.Length / textRatio); 
				if (numCharsToShow > 5)
					textToShow = text.Substring(0, numCharsToShow-5) + " ...";
				else
					textToShow = text.Substring(0, numCharsToShow);
			}
			return textToShow;
		}

		const string OUR_FONT_FAMILY = "Segoe UI"; 
		private static FontFamily _ourFontFamily = null;

		public static void SubscribeToStopEvent(GenericEventHandler stopDelegate)
		{
			_stopDelegate = stopDelegate;
		}

		public static void SubscribeToRestartViewEvent(GenericEventHandler restartViewDelegate)
		{
			_restartViewDelegate = restartViewDelegate;
		}
        
		public static void ThrowStopEvent()
		{
			EventsHelper.Fire(_stopDelegate);
		}

		public static void ThrowRestartViewEvent()
		{
			EventsHelper.Fire(_restartViewDelegate);
		}

		/// <summary>
		/// Runs its search only once per process. It posts WM_CLOSE to every matching dialog, 300
		/// ms apart, until none is found. It returns true if at least one was closed.
		/// </summary>
		public static bool CheckSplashScreen()
		{
			bool found = false;
			if (_checkSplashScreen)
			{
				IntPtr splashHandle = FindWindow("#32770", "Galrarel View Start");
				while (splashHandle != IntPtr.Zero)
				{
					PostMessage(splashHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
					found = true;
					Thread.Sleep(300);
					splashHandle = FindWindow("#32770", "Galrarel View Start");
				}
				// Cleared even when nothing was found, so later calls cost nothing and always
				// return false.
				_checkSplashScreen = false;
			}
			return found;
		}	

		public static FontFamily GetOurFontFamily()
		{
			if (_ourFontFamily == null)
				_ourFontFamily = new FontFamily(OUR_FONT_FAMILY);
			return _ourFontFamily;
		}

		public static BitmapFrame GetOurIcon()
		{
			Uri uri = new Uri("pack://application:,,,/FusionView.UIResources;component/Images/TelviTecFusion.ico", UriKind.RelativeOrAbsolute);
			return System.Windows.Media.Imaging.BitmapFrame.Create(uri);
		}

        public static bool ConvertTextToInt32(string text, out int value)
        {
            if (int.TryParse(text, out value))
                return true;
            value = 0;
            return false;
        }

        public static bool ConvertTextToDouble(string text, out double value)
        {
			// A NaN from the neutral-culture parser is taken as failure, and the out value is set
			// to 0.
			value = Util.ParseDoubleNeutral(text);
			if (Double.IsNaN(value))
			{
				value = 0;
				return false;
			}
            return true;
        }

		/////////////////////////////////////
		/// Timer helpers...

		public static void DoAfterMilliseconds(int milliseconds, GenericEventHandler handler)
		{
			// Runs the handler once on the dispatcher thread after the delay, which never goes
			// below 10 ms. The timer stays referenced in _timers until it fires.
			if (milliseconds < 10)
				milliseconds = 10;

			DispatcherTimer dispatcherTimer = new DispatcherTimer();
			lock (_timers)
			{
				_timers.Add(dispatcherTimer);
			}

			EventHandler anotherHandler = (o, e) =>
			{
				// Stopped before the handler fires, so the handler runs only once even if it
				// blocks or pumps messages.
				dispatcherTimer.Stop();
				EventsHelper.Fire(handler);
				lock (_timers)
				{
					_timers.Remove(dispatcherTimer);
				}
			};
			dispatcherTimer.Tick += anotherHandler;
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
			dispatcherTimer.Start();
		}

		/** You can control when your stopwatch is restarted by changing the delayFirstExecution. If 
		 I apply a search criteria and want to wait until answer is stable before getting results,
		 I would set this to False to wait before getting the result.  If instead I apply a zoom factor
		 to a set of photos and want to see them zoom instantaneously and then wait until it's stable
		 before magnifying the one photo, I would set this to True.*/
		public static void DoRarely(int delayInMilliseconds, string uniqueId, GenericEventHandler handler, bool delayFirstExecution=false)
		{
			if (uniqueId == null || handler == null)
				return;

			string key = uniqueId;
			DateTime lastTime = DateTime.MinValue;

			lock (_rareDelegates)
			{
				if (!_rareDelegates.ContainsKey(key))
				{
					_rareDelegates[key] = new RareDelegator();
					// Setting LastTime to now on the first call pushes the first run to the timer
					// tick instead of running it immediately.
					if (delayFirstExecution)
						_rareDelegates[key].LastTime = DateTime.Now;
				}

				// Only the most recent handler is kept. Earlier ones that haven't run yet are
				// dropped.
				_rareDelegates[key].Handler = handler;
				lastTime = _rareDelegates[key].LastTime;
				// Marks the stored handler as not yet run, so the next tick or immediate check
				// will run it.
				_rareDelegates[key].Executed = false;
			}

			TimeSpan timeSinceLastTime = DateTime.Now - lastTime;
			// Runs at once when the previous run is older than the delay. Otherwise the timer
			// below takes care of it.
			if (timeSinceLastTime.TotalMilliseconds > delayInMilliseconds)
				stopTimerAndExecuteHandler(key);

			lock (_rareDelegates)
			{
				// One timer per key. Later calls reuse it, and a new one is created only after the
				// entry was removed.
				if (_rareDelegates[key].Timer == null)
				{
					_rareDelegates[key].Timer = new DispatcherTimer();
					_rareDelegates[key].Timer.Tick += (o, e) =>
						{
							bool timerIsStillGood = false;
							lock (_rareDelegates)
							{
								// Prevent race conditions...
								if (_rareDelegates.ContainsKey(key))
									if (_rareDelegates[key].Timer != null)
										timerIsStillGood = true;
							}

							if (timerIsStillGood)
								stopTimerAndExecuteHandler(key);
						};
					_rareDelegates[key].Timer.Interval = TimeSpan.FromMilliseconds(delayInMilliseconds);
					_rareDelegates[key].Timer.Start();
				}
			}
		}

		public static void DoInGuiThread(GenericEventHandler handler)
		{
			if (Util.IsInvokeRequired)
				EventsHelper.UIDispatcher.Invoke(handler);
			else
				handler();
		}

		/// <summary>
		/// Called from DoRarely and from the timer tick. When the stored handler already ran, this
		/// call stops the timer and removes the key, which ends the throttling for that id.
		/// Otherwise it marks the handler as run under the lock and then fires it outside the lock.
		/// </summary>
		private static void stopTimerAndExecuteHandler(string key)
		{
			GenericEventHandler myHandler = null;
			bool executedPreviously = true; // ludicrous default, but we won't use it if there's no handler to set it.
			lock (_rareDelegates)
			{
				// Prevent race conditions. Whether stopTimerAndExecuteHandler is called by the timer tick or by DoRarely, 
				// this ensures couple of things:
				// * the check for time interval has to be done within a locked section so that only one thread gets the delegate
				// * once we check, we update LastTime under the lock, so that the other thread, if it comes after, will not execute delegate
				// * similarly, we need to reset Executed flag under lock, so that a new thread that calls DoRarely will execute the new delegate.
				if (_rareDelegates.ContainsKey(key))
				{
					// LastTime is updated under the lock before firing, so a concurrent caller
					// sees a recent time and doesn't fire too.
					_rareDelegates[key].LastTime = DateTime.Now; // Don't do too early or race conditions.
					myHandler = _rareDelegates[key].Handler;
					executedPreviously = _rareDelegates[key].Executed;
					if (executedPreviously)
					{
						if (_rareDelegates[key].Timer != null)
						{
							_rareDelegates[key].Timer.Stop();
							_rareDelegates[key].Timer = null;
						}
						_rareDelegates.Remove(key);
					}
					else
						_rareDelegates[key].Executed = true;
				}
				else
					return;
			}
			
			if (myHandler != null && !executedPreviously)
			{
				// Fired outside the lock so that a handler calling DoRarely again doesn't hold
				// _rareDelegates while it runs.
				EventsHelper.Fire(myHandler);
			}
		}

		// handler returns true if it wants to be repeated
		// The handler takes a RefBool that "enough" must be false for the handler to be repeated.
		// We use RefBool instead of bool or boolean so that the caller function can properly tell
		// us when to stop.  Alternatively, the handler can simply make its own decision at the 
		// appropriate time.
		public static void DoRepeatAfterMilliseconds(int milliseconds, int maxIterations, GenericEventHandler<int, RefBool> handler)
		{
			if (milliseconds < 10)
				milliseconds = 10;

			DispatcherTimer dispatcherTimer = new DispatcherTimer();
			lock (_timers)
			{
				_timers.Add(dispatcherTimer);
			}
			RefBool enough = new RefBool();
			int iteration = 0;
			dispatcherTimer.Tick += (o, e) =>
                                        {
                                            ++iteration;
											EventsHelper.Fire(handler, iteration, enough);
                                            if (enough.Indeed || iteration >= maxIterations)
                                            {
                                                dispatcherTimer.Stop();
                                                lock (_timers)
                                                {
                                                    _timers.Remove(dispatcherTimer);
                                                }
                                            }
                                        };
			dispatcherTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
			dispatcherTimer.Start();
		}

		/// <summary>
		/// Runs work on a background thread and then calls the completion handler on that same
		/// worker thread with null or the caught exception. A positive timeout aborts the thread
		/// through a dispatcher timer, so the timeout only fires while this dispatcher is pumping.
		/// </summary>
		public static void oldDoThread(string threadName, int timeoutInMilliseconds, GenericEventHandler toBeDoneInThread, GenericEventHandler<Exception> toBeDoneBackInGuiThread, ThreadPriority priority = ThreadPriority.BelowNormal)
		{
			Thread thread = new Thread(
				() => 
				{
					Exception retVal = null;
					try
					{
						toBeDoneInThread(); // may throw exception
					}
					catch (ThreadAbortException ex)
					{
						// ResetAbort keeps the abort from rethrowing at the end of the catch. The
						// completion handler still runs and receives the ThreadAbortException.
						Thread.ResetAbort();
						retVal = ex;
					}
					catch (Exception ex)
					{
						retVal = ex;
					}
					// We're done.  Whether it completed normally or aborted, the result
					// will either be null or will contain an ThreadAbortException.
					EventsHelper.Fire(toBeDoneBackInGuiThread, retVal);
				});
			// Background threads don't keep the process alive at exit.
			thread.IsBackground = true;
			thread.Name = threadName;
			thread.Priority = priority;

			// Terminator thread
			if (timeoutInMilliseconds > 0)
			{
				DoAfterMilliseconds(timeoutInMilliseconds,
									() =>
									{
										if (thread.IsAlive)
											thread.Abort();
									});
			}

			thread.Start();
		}

		/// <summary>
		/// Delegates the same work, timeout, completion and priority to a Needle.
		/// </summary>
		public static void DoThread(string threadName, int timeoutInMilliseconds, GenericEventHandler toBeDoneInThread, GenericEventHandler<Exception> toBeDoneBackInGuiThread, ThreadPriority priority = ThreadPriority.BelowNormal)
		{
			Needle needle = new Needle(
				threadName,
				timeoutInMilliseconds,
				toBeDoneInThread,
				toBeDoneBackInGuiThread,
				priority);

			Needle.StartNeedle(needle);
		}

		/** This trick assumes that everything is running in one thread, and it uses the Windows pump to get
         * the Refresh job done sooner.  */
		public static void Refresh(DependencyObject obj)
		{
            // Invoke blocks until the dispatcher reaches Loaded priority. Pending work of higher
            // priority, such as layout and data binding, is done by then.
            obj.Dispatcher.Invoke(DispatcherPriority.Loaded, new ParameterlessDelegate(() => { }));
		}
		
		/** This trick assumes that everything is running in one thread, and it uses the Windows pump to get
        * the Refresh job done sooner.  */
		public static void RefreshNow(DependencyObject obj)
		{
            // Send is the highest priority, so this returns right after the queue is re-entered,
            // without waiting for lower-priority work.
            obj.Dispatcher.Invoke(DispatcherPriority.Send, new ParameterlessDelegate(() => { }));
		}

		// A dispatcher runs only on the same thread as where the Visuals have been created.
		// Therefore, this function requires that it be called from the main thread only.
		// It runs a Send so that it causes the commands to actually be executed, rather than
		// just queued.
		// It assumes that the GUI was setup while DoEvent was running.  
		public static void RefreshAll()
		{
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new ParameterlessDelegate(() => { }));
		}

		// Useful for dialog boxes that have been closed.  For other windows that may be hidden and shown more
		// frequently, it's more appropriate just to Show and Hide the windows.
		public static void RemindWpfToRedrawWindow(Window window)
        {
            // Redraws after N milliseconds and again after 3*N milliseconds whenever the window
            // becomes visible.
			if (window != null)
				window.IsVisibleChanged += delegate(object sender, DependencyPropertyChangedEventArgs e) 
                                                {
                                                    if (window.IsVisible)
                                                    {
                                                        DoAfterMilliseconds(500, () => Win32.RedrawWindow(window));
                                                        DoAfterMilliseconds(1500, () => Win32.RedrawWindow(window));
                                                    }
                                                };
        }

        // For some reason, the server deals fairly well with UTC times but 
        // it chokes on anything else.  We therefore convert all UTC times
        // to fixed times with no notion of UTC, just before sending the times
        // to the server.  If we receive a time from the server, we can
        // call DateTime.SpecifyKind with (Utc) without alerting anyone.  If
        // we send a time to the server, we can call with (Unspecified) and 
        // the only thing that will be different will be that the server
        // may or may not fail.
        public static DateTime UtcForJava(DateTime utcTime)
        {
			// Only the Kind changes. The ticks stay the same, so no time zone conversion happens.
			return DateTime.SpecifyKind(utcTime, DateTimeKind.Unspecified);
		}
        	
		/// <summary>
		/// The user name is lowercased but the password isn't, so passwords stay case-sensitive.
		/// ASCII encoding turns any non-ASCII character into '?', which changes the hash.
		/// </summary>
		public static string ComputeMD5Password(string userName, string password)
		{
			// The server expects the hash of the colon-connected string userName:realm:password.
			string hashString = String.Format("{0}:TelviTec:{1}", userName.ToLower(), password);
			byte[] bb = System.Text.Encoding.ASCII.GetBytes(hashString);
			byte[] mybyte = System.Security.Cryptography.MD5.Create().ComputeHash(bb);
			string hashMD5String = Util.ByteArrayToString(mybyte);
			return hashMD5String;
		}

		/** 
		 * Returns false if the folder doesn't exist or does exist and the zip was completed.
		 * Returns true if the user cancels.*/
		public static bool ZipFolder(string fullPathToNotYetZippedFolder, string fullNameForZipFileToBeCreated, ProgressDelegate progress)
		{
			bool success = false;
			if (!String.IsNullOrEmpty(fullPathToNotYetZippedFolder) && 
				Directory.Exists(fullPathToNotYetZippedFolder))
			{
				// AddFileToZip opens the package with OpenOrCreate, so an older zip has to be
				// removed here or its parts would stay in the new one.
				if (System.IO.File.Exists(fullNameForZipFileToBeCreated))
					System.IO.File.Delete(fullNameForZipFileToBeCreated);
			
				long startTime = DateTime.Now.Ticks;
				DirectoryInfo zipFromFolder = new DirectoryInfo(fullPathToNotYetZippedFolder);
				success = MiscUtils.AddFolderToZip(fullNameForZipFileToBeCreated, zipFromFolder, zipFromFolder, progress);
				long stopTime = DateTime.Now.Ticks;
				// Ticks are 100 ns, so dividing by 10 gives microseconds.
				long elapsedTime = (stopTime - startTime) / 10;
				Logger.GetInstance().WriteVerbose("ZipFolder: " + fullPathToNotYetZippedFolder + " to " + fullNameForZipFileToBeCreated + " took " + elapsedTime.ToString("N") + " usec");
			}
			return success;
		}

		/// <summary>
		/// Adds files before subfolders, depth first. Progress is asked after each file, and a true
		/// answer (cancel) stops everything at once.
		/// </summary>
		public static bool AddFolderToZip(string fullNameForZipFileToBeCreated, DirectoryInfo sourceFolder, DirectoryInfo baseFolder, ProgressDelegate progress)
		{
			bool success = false;
            foreach (FileInfo file in sourceFolder.GetFiles())
            {
                AddFileToZip(fullNameForZipFileToBeCreated, file.FullName, baseFolder.FullName);
                if (progress != null)
                {
                    success = progress();
                    if (success)
                        return true;
                }
            }

			foreach (DirectoryInfo folder in sourceFolder.GetDirectories())
			{
				success = AddFolderToZip(fullNameForZipFileToBeCreated, folder, baseFolder, progress);
				if (success)
					return true;
			}
			return false;
		}

		public static void AddFileToZip(string zipFilename, string fileToAdd, string baseFolder)
		{
			try
			{
				// The package is opened and closed once per file. Each file is committed on its
				// own, and a failure only loses that file.
				using (Package zip = System.IO.Packaging.Package.Open(zipFilename, FileMode.OpenOrCreate))
				{
					// The part name is the path relative to baseFolder, with spaces changed to
					// underscores. Two source names that differ only by space versus underscore
					// end up as the same part, and the later one replaces the earlier.
					string destFilename = fileToAdd.Replace(baseFolder, "");
					destFilename = destFilename.Replace(" ", "_");
					Uri uri = PackUriHelper.CreatePartUri(new Uri(destFilename, UriKind.Relative));
					if (zip.PartExists(uri))
					{
						zip.DeletePart(uri);
					}
					PackagePart part = zip.CreatePart(uri, GetContentType(fileToAdd), CompressionOption.Normal);
					using (FileStream fileStream = new FileStream(fileToAdd, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						using (Stream dest = part.GetStream())
						{
							CopyStream(fileStream, dest);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.GetInstance().WriteError("AddFileToZip: failed to add file " + fileToAdd + " to zip.  Exception: " + ex.Message);
			}
		}

		/// <summary>
		/// Looks up the MIME type that the registry records for the extension, falling back to the
		/// default.
		/// </summary>
		public static string GetContentType(string filePath)
		{
			const string DEFAULT_CONTENT_TYPE = "application/octetstream";
			string result = DEFAULT_CONTENT_TYPE;
			string ext = Path.GetExtension(filePath).ToLower();
			RegistryKey baseKey = Registry.ClassesRoot.OpenSubKey(ext);
			if (baseKey != null && baseKey.GetValue("Content Type") != null)
			{
				result = baseKey.GetValue("Content Type").ToString(); // may not be what we need, but it's a good guess!
			}
			return result;
		}

		public static void CopyStream(FileStream inputStream, Stream outputStream)
		{
			// The buffer is never larger than 4096 bytes or the file. A zero-length file gets a
			// zero-length buffer, Read returns 0 and nothing is written.
			long bufferSize = inputStream.Length < 4096 ? inputStream.Length : 4096;
			byte[] buffer = new byte[bufferSize];
			int bytesRead = 0;
			long bytesWritten = 0;

			while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
			{
				outputStream.Write(buffer, 0, bytesRead);
				bytesWritten += bufferSize;
			}
		}

		public static int CountFiles(DirectoryInfo sourceDir)
		{
			int result = sourceDir.GetFiles().Length;

			foreach (DirectoryInfo subDir in sourceDir.GetDirectories())
				result += CountFiles(subDir);
			return result;
		}

		/// <summary>
		/// Copies the contents of input directory to target directory. Creates 
		/// directory if it does not exist. If a file with same name already
		/// exists in target directory and is older, then it overwrites the file.
		/// </summary>
		/// <param name="sourceDir">Input directory, whose contents to be copied.</param>
		/// <param name="targetDir">Target directory.</param>
		/// <returns>True if the user cancelled, false otherwise.</returns>
		/// 
		// This function assumes that default priority is pretty high
        public static bool CopyDirectory(DirectoryInfo sourceDir, DirectoryInfo targetDir, ProgressDelegate progressDelegate)
		{
			bool userHasCancelled = false;
			foreach (FileInfo file in sourceDir.GetFiles())
			{
				FileInfo destinationFile = new FileInfo(Path.Combine(targetDir.FullName, file.Name));
				if (!destinationFile.Exists || destinationFile.LastWriteTimeUtc < file.LastWriteTimeUtc)
				{
					// The target folder is created only when a file is actually copied, so source
					// folders with no files to copy create no target folder.
					if (!targetDir.Exists)
					{
						targetDir.Create();
						targetDir.Attributes = sourceDir.Attributes;
					}
					try
					{
						file.CopyTo(destinationFile.FullName, true);
					}
					catch (Exception ex)
					{
						// The copy error is wrapped with the target path and rethrown. This ends
						// the whole copy, unlike the zip helpers which go on.
						throw new Exception("Exception occurred while copying: " + destinationFile.FullName, ex);
					}
				}

                if (progressDelegate != null)
                {
					userHasCancelled = progressDelegate();
                    if (userHasCancelled)
                        return true;
                }
			}

			foreach (DirectoryInfo sourceSubDir in sourceDir.GetDirectories())
			{
				DirectoryInfo destinationSubDir = new DirectoryInfo(Path.Combine(targetDir.FullName, sourceSubDir.Name));
				userHasCancelled = CopyDirectory(sourceSubDir, destinationSubDir, progressDelegate);
				if (userHasCancelled)
					return true;
			}
			return false;
		}

        // Assumes that default priority is pretty high
        public static bool CopyFiles(List<string> sourceFileNames, DirectoryInfo targetDir, ProgressDelegate progressDelegate)
        {
			bool userHasCancelled = false;
            foreach (string sourceFileName in sourceFileNames)
            {
                FileInfo sourceFile = new FileInfo(sourceFileName);
                FileInfo destinationFile = new FileInfo(Path.Combine(targetDir.FullName, sourceFile.Name));
                if (!destinationFile.Exists || destinationFile.LastWriteTimeUtc < sourceFile.LastWriteTimeUtc)
                {
                    try
                    {
                        if (!targetDir.Exists)
                        {
                            Util.CreateDirectory(targetDir.FullName);
                        }
                        sourceFile.CopyTo(destinationFile.FullName, true);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Exception occurred while copying: " + destinationFile.FullName, ex);
                    }
                }

                if (progressDelegate != null)
                {
                    userHasCancelled = progressDelegate();
                    if (userHasCancelled)
                        return true;
                }
            }
            return false;  // hasn't been cancelled
        }

		/// <summary>
		/// Each dot-separated label must have 1-63 characters from the class and must not start or
		/// end with '-'. An empty label, as in "a..b" or a trailing dot, fails. Null input throws.
		/// </summary>
		public static bool ValidateHostName(string hostName)
		{
			string trimmed = hostName.Trim();
			if (trimmed == "")
				return false;
			if (trimmed.Length > 255)
				return false;

			string[] Labels = trimmed.Split('.');

			foreach (string label in Labels)
			{
				if (! Regex.IsMatch(label, "^[A-z0-9\\-]{1,63}$"))
				{
					return false;
				}
				if (!Regex.IsMatch(label, "^[^\\-]") || !Regex.IsMatch(label, "[^\\-]$"))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns a UI text key describing the error, or an empty string when the port is 1-65535.
		/// Non-numeric text is treated as invalid.
		/// </summary>
		public static string ValidatePort(string portText)
		{
			string trimmed = portText.Trim();
			if (trimmed == string.Empty)
				return "ErrNoPort";

			int tryportnumber = -1;
			try
			{
				tryportnumber = Convert.ToInt32(trimmed);
			}
			catch { }
			if (tryportnumber < 1 || tryportnumber > 65535)
				return "ErrInvalidPortNumber";

			return string.Empty;
		}

		/// <summary>
		/// Example: 3725 gives the hour form for 1, the minute form for 2 and the seconds form for
		/// 5, separated by spaces. Seconds appear only when non-zero or when nothing else was
		/// written, so 0 with zeroAllowed gives the zero-seconds form. 0 without zeroAllowed gives
		/// "".
		/// </summary>
		public static string ConvertSecondsToTimeString(int timeInSeconds, bool zeroAllowed)
		{
			StringBuilder sb = new StringBuilder();
			if(!zeroAllowed && timeInSeconds == 0)
				return "";
			int timeLeft = timeInSeconds;
			int hour = timeLeft / 3600;
			timeLeft = timeLeft % 3600;
			int minute = timeLeft / 60;
			int second = timeLeft % 60;

			if (hour != 0)
			{
				if (hour == 1)
				{
					sb.AppendFormat(UIText.Get("FormatHour"), hour);
				}
				else
				{
					sb.AppendFormat(UIText.Get("FormatHours"), hour);
				}
			}
			if (minute != 0)
			{
				if (hour != 0)
					sb.Append(" ");
				if (minute == 1)
				{
					sb.AppendFormat(UIText.Get("FormatMinute"), minute);
				}
				else
				{
					sb.AppendFormat(UIText.Get("FormatMinutes"), minute);
				}
			}
			if (sb.Length == 0 || second != 0)
			{
				if (hour != 0 || minute != 0)
					sb.Append(" ");
				if (second == 1)
				{
					sb.AppendFormat(UIText.Get("FormatSecond"), second);
				}
				else
				{
					sb.AppendFormat(UIText.Get("FormatSeconds"), second);
				}
			}

			return sb.ToString();
		}

		public static double HoursFromBeginningOfFirstDay()
		{
			// Measured from midnight of the day the view started. Example: started at 22:00, now
			// 01:00 the next day, gives 25 hours.
			DateTime timeOfBeginningOfFirstDay = ViewStartTime - ViewStartTime.TimeOfDay;
			TimeSpan span = DateTime.Now - timeOfBeginningOfFirstDay;
			double totalHoursSinceBeginningOfFirstDay = span.TotalHours;
			return totalHoursSinceBeginningOfFirstDay;
		}

		// The graphics APIs prefer to have a pixel width aligned to a 4-byte/32-Bit boundary,
		// so that a single read can read the correct number of bytes.  This routine will
		// return a width that ensures that alignment.
		public static int GetSafeImageWidth(int width)
		{
			// Rounds up to a multiple of 4. Example: 5 becomes 8, and 8 stays 8.
			return (width + 3) / 4 * 4;
		}

		// http://msdn.microsoft.com/en-CA/library/ms629322.aspx
		// The graphics APIs prefer to have a pixel width aligned to a 4-byte/32-Bit boundary,
		// so that a single read can read the correct number of bytes.  The function returned
		// below aligns to a 4-byte boundary and returns the number of bytes for the width
		// of the image.
		public static int GetBitmapStride(int width, int bytesPerPixel)
		{
			// Example: width 5 at 3 bytes per pixel is 15 bytes, rounded up to 16.
			return (width * bytesPerPixel + 3) / 4 * 4;
		}


		public static bool IsLetter(System.Windows.Input.Key key)
		{
			return (key >= System.Windows.Input.Key.A && key <= System.Windows.Input.Key.Z);
		}

		/* Returns true if the key is a numeral on the top of the keyboard, regardless of shift key. 
		 * If "c" is a digit, it will be 0-9. */
		public static bool IsDigit(System.Windows.Input.Key key)
		{
			return IsNumeric(key, false);
		}
		public static bool IsDigit(System.Windows.Input.Key key, out char c)
		{
			if (IsDigit(key))
			{
				string keyName = key.ToString();
				// The last character of the key name is the digit, as in D7 or NumPad7, which both
				// give '7'.
				c = keyName[keyName.Length - 1];
				return true;
			}
			c = '0';
			return false;
		}
		public static bool IsNumeric(System.Windows.Input.Key key, bool ignoreShift)
		{
			// Numpad digits always count. Top-row digits are rejected while Shift is held unless
			// ignoreShift is set.
			if (key >= System.Windows.Input.Key.NumPad0 && key <= System.Windows.Input.Key.NumPad9)
				return true;
			if (!ignoreShift && (Keyboard.Modifiers & ModifierKeys.Shift) != 0)
				return false;
			if (key >= System.Windows.Input.Key.D0 && key <= System.Windows.Input.Key.D9)
				return true;
			return false;
		}
		public static bool IsEditKey(System.Windows.Input.Key key)
		{
			switch (key)
			{
				case Key.Left:   // no movement around or beyond field
				case Key.Right:
				case Key.Back:   // delete from end only
				case Key.Delete:
				case Key.Clear:  // equals select-all followed by delete
				case Key.Home:   // no movement around or beyond field
				case Key.End:
				case Key.Insert: // no changing mode - field accepted no matter what
				case Key.Select:
					return true;
			}
			return false;
		}
		public static bool IsEnterKey(System.Windows.Input.Key key)
		{
			return (key == Key.Enter || key == Key.Return);
		}
		public static bool IsCancelKey(this System.Windows.Input.Key key)
		{
			return (key == Key.Cancel || key == Key.Escape);
		}
		public static bool IsShiftKey(System.Windows.Input.Key key)
		{
			return (key == Key.LeftShift || key == Key.RightShift);
		}
		public static bool IsShiftPressed()
		{
			int mods = (int)Keyboard.Modifiers;
			int shiftKeys = (int)ModifierKeys.Shift;
			return (mods & shiftKeys) > 0;
		}

		// The .Oem3 is the backquote that sits under ESC on the keyboard.
		// The .Tab is the usual Tab.
		public static bool IsSpecialKeySetPressed(KeyEventArgs e)
		{
			bool isCtrlShiftOem3 = 
				((int)(Keyboard.Modifiers) & (int) ModifierKeys.Control) > 0 &&
				((int)(Keyboard.Modifiers) & (int) ModifierKeys.Shift) > 0 &&
				e.Key == Key.Oem3;
			bool isCtrlShiftTab = 
				((int)(Keyboard.Modifiers) & (int) ModifierKeys.Control) > 0 &&
				((int)(Keyboard.Modifiers) & (int) ModifierKeys.Shift) > 0 &&
				e.Key == Key.Tab;

			return isCtrlShiftOem3 || isCtrlShiftTab;
		}

		public static Point GetMousePositionRelativeTo(UIElement relativeTo)
		{
			Point mouseAbsolutePos = Win32.GetCursorPosition();
			Point mouseRelativePos = relativeTo.PointFromScreen(mouseAbsolutePos);
			return mouseRelativePos;
		}

		public static string SubstituteChar(string text, int index, char c)
		{
			// An out-of-range index returns the text unchanged.
			if (index < 0 || index >= text.Length)
				return text;

			string result = "";
			if (index > 0)
				result = text.Substring(0, index);
			result += c;
			if (index < text.Length - 1)
				result += text.Substring(index + 1);

			return result;
		}

		// Assumes the font is mono-spaced, as it uses the string length as width, and assumes that
		// there is at least one character to the left of index. If index == text.Length, behaves
		// as though the letter is appended to the end of the text.
		public static string InsertString(string textToInsertInto, int indexToInsertAt, string toBeInserted)
		{
			// Out-of-range indexes are clamped: a negative one prepends and one past the end
			// appends.
			if (indexToInsertAt <= 0)
				return toBeInserted + textToInsertInto;

			if (indexToInsertAt >= textToInsertInto.Length)
				return textToInsertInto + toBeInserted;

			string result = textToInsertInto.Substring(0, indexToInsertAt);
			result += toBeInserted;
			result += textToInsertInto.Substring(indexToInsertAt);

			return result;
		}

		// Returns a rectangle related to the input rectangle which fits within the window at
		// the three lengths indicated.  If any of the lengths are less than zero, then the result
		// will be a zero-sized rectangle outside the boundaries.  If any of the lengths are zero,
		// then the returned rectangle may have height and width of zero.
		public static Rect EnsureRectWithinSize(Rect rect, double width, double height)
		{
			if (width < 0 || height < 0)
				return new Rect(0, 0, 0, 0);

			try
			{
				// Keep the width positive.
				rect.Width = Math.Max(0, Math.Min(rect.Width, rect.Width + rect.X));
				// Keep the lefthand edge within the width.
				rect.X = Math.Max(rect.X, 0);
				rect.X = Math.Min(rect.X, width);
				// Keep the right width in bounds also.
                rect.Width = Math.Max(0, Math.Min(rect.Width, width - rect.X));

				// Same for the height now.
				// Keep the height positive.
				rect.Height = Math.Max(0, Math.Min(rect.Height, rect.Height + rect.Y));
				// Keep the lefthand edge within the height.
				rect.Y = Math.Max(rect.Y, 0);
				rect.Y = Math.Min(rect.Y, height);
				// Keep the right height in bounds also.
				rect.Height = Math.Max(0, Math.Min(rect.Height, height - rect.Y));
			}
			catch (Exception ex)
			{
				Logger.GetInstance().WriteError("EnsureRectWithinSize: exception: {0}", ex.Message);
			}
			return rect;
		}

		// Returns a rectangle of the same size and clipped as needed to place it within the input
		// rectangle. Output rectangle always has valid height and width and doesn't go past the
		// edges of the area.
		public static Rect PositionRectWithinSize(Rect rect, double width, double height)
		{
			if (width < 0 || height < 0)
				return new Rect(0, 0, 0, 0);

			// keep it valid. It gets clipped later if it won't fit into the area.
			// width > 0
			rect.Width = Math.Min(rect.Width, width);
			// height > 0
			rect.Height = Math.Min(rect.Height, height );
			// width + x < width
			rect.X = Math.Min(rect.X, width - rect.Width );
			// x > 0
			rect.X = Math.Max(rect.X, 0);
			// height + y < height
			rect.Y = Math.Min(rect.Y, height - rect.Height);
			// x > 0
			rect.Y = Math.Max(rect.Y, 0);

			return rect;
		}

		// Returns a rectangle with same height/width ratio as the input rectangle but which fits
		// within the window at the three lengths indicated.  When the return value has the same
		// aspect ratio, then all the lines of the rect will grow at the same rate.  The result
		// is centered within the given width and height.
		public static Rect KeepAspectWithinSize(Rect rect, double width, double height)
		{
			// Keep the height positive.
			if (width <= 0 || height <= 0)
				return new Rect(0, 0, 0, 0);

			// Do an aspect ratio calculation comparing the rect box with the whole view rectangle
			// to find the one with lowest aspect ratio.
			// Higher aspect ratio means wider.  Wider means limited by width, so we can stretch
			// that dimension: increase the height until the aspect ratio matches the larger
			// rect aspect ratio.  Conversely, Tall means limited by the height, so we can stretch
			// that dimension: increase the width until the aspect ratio matches the larger rect
			// aspect ratio.
			double areaAspectRatio = width / height;
			// Example: a 16x9 rect in 100x100 is wider than the area, so W=100, H=56.25 and
			// Y=21.875.
			double rectAspectRatio = rect.Width / rect.Height;

			if (rectAspectRatio > areaAspectRatio)
			{
				// Wide: scale up until width is limiting factor.
				rect.Width = width;
				rect.Height = rect.Width / rectAspectRatio;
			}
			else // taller than rectangle shape: scale up until height is limiting factor.
			{
				rect.Height = height;
				rect.Width = rect.Height * rectAspectRatio;
			}
			// Center the rectangle within the given size.
			rect.X = (width - rect.Width) / 2;
			rect.Y = (height - rect.Height) / 2;

			return rect;
		}

		// Time handler
		// Assumes the DateTime we receive may be messed up.
		// We currently have a particular problem with DateTimes stripped from
		// the Mode Payloads on the Server.
		// This method sets it to the current date without modifying anything else,
		// so that we will be able to spot regressions in drawing and locate events.
		// The time given is treated as UTC and returned as local time.
		public static DateTime StupidifyTime(DateTime time)
		{
			DateTime now = DateTime.Now;
			// Keeps today's local date together with the given hour, minute and second. The date,
			// the milliseconds and the Kind of the input are dropped.
			DateTime justTime = new DateTime(now.Year, now.Month, now.Day, time.Hour, time.Minute, time.Second);

			DateTime asUtc = DateTime.SpecifyKind(justTime, DateTimeKind.Utc);
			DateTime asLocal = asUtc.ToLocalTime();
			return asLocal;
		}

		/// <summary>
		/// Checks parents only, so el itself is never returned even when it is a UserControl.
		/// </summary>
		public static UserControl GetParentUserControl(FrameworkElement el)
		{
			for (FrameworkElement currentEl = el; currentEl != null; currentEl = (currentEl.Parent as FrameworkElement))
			{
				if (currentEl.Parent is UserControl)
					return (currentEl.Parent as UserControl);
			}
			return null;
		}

		/** Returns true if the window would be sort-of-mostly visible. */
		public static bool IsWindowOnVisibleScreen(double left, double top, double width, double height)
		{
			// Allows some bad luck (window poking 31 pixels over the edges)
			int borderSlop = 30;
			// The rectangle is shrunk to 30 pixels in from the top-left and kept at least 30 wide
			// and high. Example: a 400x300 window at (-380, 0) tests (-350, 30, 370, 270) against
			// each screen.
			left += borderSlop;
			top += borderSlop;
			width = Math.Max(borderSlop, width-borderSlop);
			height = Math.Max(borderSlop, height-borderSlop);
			System.Drawing.Rectangle portion = new System.Drawing.Rectangle((int)left, (int)top, (int)width, (int)height);

			foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
			{
				if (portion.IntersectsWith(s.Bounds))
					return true;
			}
			return false;
		}

		/** Moves the window to the first screen if it isn't on a visible screen. */
		public static void EnsureWindowOnVisibleScreen(Window window, double width, double height)
		{
			// NaN, as with an Auto size, is treated as 0. The tested area then falls back to the
			// 30-pixel minimum.
			if (Double.IsNaN(width))
				width = 0;
			if (Double.IsNaN(height))
				height = 0;
			if (!MiscUtils.IsWindowOnVisibleScreen(window.Left, window.Top, width, height))
			{
				window.Left = MiscUtils.FirstScreen.Left;
				window.Top = MiscUtils.FirstScreen.Top;
			}
		}

		public static Rect FirstScreen
		{
			get
			{
				double left = 0;
				double top = 0;
				double width = 0;
				double height = 0;
				System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
				// With no screens reported, the result is an empty rect at 0,0.
				if (screens.Length > 0)
				{
					left = screens[0].WorkingArea.Left;
					top = screens[0].WorkingArea.Top;
					width = screens[0].WorkingArea.Width;
					height = screens[0].WorkingArea.Height;
				}
				return new Rect(left, top, width, height);
			}
		}

		/// <summary>
		/// Clones by writing the object to XAML and reading it back. Only what XamlWriter
		/// serialises is carried over to the clone.
		/// </summary>
		public static object CloneXAML(object xamlObject)
		{
			object xamlClone = null;
			string xmlSave = System.Windows.Markup.XamlWriter.Save(xamlObject);
			System.IO.StringReader stringReader = new System.IO.StringReader(xmlSave);
			using (XmlReader xmlReader = XmlReader.Create(stringReader))
			{
				xamlClone = XamlReader.Load(xmlReader);
				xmlReader.Close();
				stringReader.Dispose();
			}
			return xamlClone;
		}

		public static void LogException(string title, Exception ex)
		{
			// An abort is logged as a timeout, matching the abort that the thread helpers' timeout
			// causes. A null exception logs nothing.
			if(ex is ThreadAbortException)
				Logger.GetInstance().WriteError(title + " - " + UIText.Get("OperationTimedOut"));
			else if (ex != null)
				Logger.GetInstance().WriteError(title + " - Exception: " + ex.Message);

		}

        public static void DebugDecomposeLong(string title, long register)
		{
            if (!DebugIni.LogDebug || DebugIni.DontLogSystem)
            {
                return;
            }
			string decomposedRegister = "";

			// Lists each set bit as its value. Example: 10 gives "2 8 ". When bit 63 is set, its
			// value prints as a negative number.
			long testbit = 1;
			for (int i = 1; i <= 64; i++)
			{
				if ((register & testbit) != 0)
					decomposedRegister += testbit + " ";
				testbit = testbit << 1; 
			}
			Logger.GetInstance().WriteSysDebug("DebugDecomposeLong: " + title + ": " + decomposedRegister);
		}

	}
}
