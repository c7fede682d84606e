// Stand-in for the phone LansaVo runs on: starts the app the way Android does on one UI thread, waits until it is idle, reads the screen as text and sends taps, typing, list picks, drags, scans, camera photos and network changes.
using System.Diagnostics;
using System.Reflection;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Akavache;
using Android.Bluetooth;
using Android.Runtime;
using LansaVo;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Switch = Microsoft.Maui.Controls.Switch;

namespace StandInDevice
{
	/// <summary>The phone with LansaVo on it: Start, drive it (each input waits until the app is idle), Stop.</summary>
	public sealed class Phone
	{
		static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(150);
		static int _requests, _dropOnAnswer;
		static bool _startedBefore;

		readonly string _appDataDirectory, _cacheDirectory;
		readonly UIThread _ui;
		MainActivity _activity;

		// counts the app's HTTP requests in flight, so that idle waits for their answers
		static Phone()
		{
			ActivitySource.AddActivityListener(new ActivityListener
			{
				ShouldListenTo = source => source.Name == "System.Net.Http",
				Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.AllData,
				ActivityStarted = _ => Interlocked.Increment(ref _requests),
				ActivityStopped = _ =>
				{
					if (Interlocked.Exchange(ref _dropOnAnswer, 0) == 1) StandInHost.IsOnline = false;
					Interlocked.Decrement(ref _requests);
				},
			});
		}

		/// <summary>A phone whose app-data and cache folders are these (kept across runs: Remember Me and the request queue survive a restart).</summary>
		public Phone(string appDataDirectory, string cacheDirectory)
		{
			_appDataDirectory = appDataDirectory;
			_cacheDirectory = cacheDirectory;
			_ui = new UIThread(Errors);
		}

		/// <summary>Exceptions the app let escape on the UI thread (on Android: a crash).</summary>
		public List<Exception> Errors { get; } = new List<Exception>();

		/// <summary>Stores the server address the app reads at OnStart (if given), then starts the app as Android does: MainApplication.OnCreate, MainActivity created.</summary>
		public void Start(string serverAddress = null)
		{
			StandInHost.UIThread = _ui;
			StandInHost.Setup(_appDataDirectory, _cacheDirectory);
			if (_startedBefore)
			{
				// a start is a new process: the app's process-wide statics as before its first start, so each handler runs once (no-op Api hooks: an earlier app's request loop never meets a null)
				Api.ProcessQueuedRequestCompleted = (_, _) => Task.FromResult(false);
				Api.ProcessQueueRequest = (_, _) => Task.CompletedTask;
				Api.ProcessSaveRequestToDisk = _ => Task.CompletedTask;
				Api.ProcessQueueChanged = Api.ProcessLoadNext = () => Task.CompletedTask;
				Api.IsProcessingQueueChanged = Api.IsThrottlingRequestsChanged = _ => { };
				Api.RequestQueue.Clear();
				Api.ClearSessionToken();
				App.CurrentUser = null;
				LansaVo.Preferences.Changed = null;
				LansaVo.Preferences.CurrentPreferencesStruct = new() { ThemeName = "Light" };
				Styles.CurrentThemeName = "Light";
				typeof(Plugin.Connectivity.Abstractions.ConnectivityImplementation).GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Plugin.Connectivity.CrossConnectivity.Current, null);
			}
			_startedBefore = true;
			if (serverAddress != null)
			{
				BlobCache.Secure.InsertObject("Api.ServerAddress", serverAddress).Wait();
			}
			Run(() =>
			{
				new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
				Android.App.Activity.StandIn.Create(_activity = new MainActivity());
			});
			WaitIdle();
		}

		/// <summary>Stops the activity (App.OnSleep), shuts the caches down and ends the UI thread; a new Phone on the same folders starts where this one stopped.</summary>
		public void Stop()
		{
			Run(() => Android.App.Activity.StandIn.Stop(_activity));
			WaitIdle();
			BlobCache.Shutdown().Wait();
			_ui.Stop();
		}

		public void Run(Action action) => _ui.Send(_ => action(), null);

		public T Run<T>(Func<T> func)
		{
			T result = default;
			Run(() => { result = func(); });
			return result;
		}

		/// <summary>Waits until the UI thread has nothing to do and no HTTP request is in flight, and that stays so for a short while; false on timeout (default 30 s).</summary>
		public bool WaitIdle(TimeSpan? timeout = null)
		{
			var clock = Stopwatch.StartNew();
			var quiet = Stopwatch.StartNew();
			long seen = -1;
			while (clock.Elapsed < (timeout ?? TimeSpan.FromSeconds(30)))
			{
				var now = Volatile.Read(ref _requests) > 0 ? -1 : _ui.Ticks;
				if (now < 0 || now != seen)
				{
					seen = now;
					quiet.Restart();
				}
				else if (quiet.Elapsed >= Settle)
				{
					return true;
				}
				Thread.Sleep(10);
			}
			return false;
		}

		/// <summary>Checks the condition on the UI thread until it holds; false on timeout.</summary>
		public bool WaitFor(Func<bool> condition, TimeSpan timeout)
		{
			var clock = Stopwatch.StartNew();
			while (!Run(condition))
			{
				if (clock.Elapsed >= timeout)
				{
					return false;
				}
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>The visible screen, one line per element: text, [field: text], &lt; button &gt;, [x] check box, * list item, and each open dialog or overlay under a --- Name --- line.</summary>
		public string Screen() => string.Join("\n", Run(Read).Where(l => !l.Hidden).Select(Render));

		/// <summary>Taps the element with this text (exact, else containing it; "TEXT #2": the second one named TEXT) on the top dialog/overlay or, if none is open, the page; with <paramref name="after"/>, the first such element below the line containing that text.</summary>
		public void Tap(string text, string after = null) => Input(lines =>
		{
			var line = Find(after == null ? lines : lines.SkipWhile(l => !Name(l.Label).Contains(after, StringComparison.OrdinalIgnoreCase)).Skip(1).ToList(), text, l => l.Kind != Kind.Header);
			switch (line.Target)
			{
				case Button button:
					button.SendClicked();
					break;
				case InputView input:
					input.Focus();
					break;
				case Switch toggle:
					// A disabled switch flips too, while on a phone a tap on it does nothing.
					toggle.IsToggled = !toggle.IsToggled;
					break;
				case View view when line.List != null && !Up(view).TakeWhile(v => v != line.List).Any(HasTap):
					line.List.SendItemTapped(line.Item);
					break;
				case View view when view.SendTap():
					break;
				default:
					throw new InvalidOperationException($"\"{text}\" cannot be tapped");
			}
		});

		/// <summary>Types into the entry or editor whose header label or placeholder is this.</summary>
		public void Type(string field, string text) => Input(lines =>
		{
			var input = (InputView)Find(lines, field, l => l.Kind == Kind.Input, l => l.Hint).Target;
			input.Focus();
			// The whole text arrives as one change that replaces the old text, even in a disabled
			// field. A keyboard would raise one change per keystroke instead.
			input.Text = text;
		});

		/// <summary>Taps the list item (CollectionView row, or a choice of a choice dialog) that shows this text.</summary>
		public void Pick(string itemText) => Input(lines =>
		{
			var line = Find(lines, itemText, l => l.Kind == Kind.Item);
			line.List.SendItemTapped(line.Item);
		});

		/// <summary>Pulls the shown list down: its RefreshView refreshes; waits until it stops refreshing.</summary>
		public void Pull()
		{
			static RefreshView Shown(Element e) => e is VisualElement { IsVisible: false } ? null
				: e as RefreshView ?? e.GetVisualChildren().OfType<Element>().Select(Shown).FirstOrDefault(r => r != null);
			RefreshView refresh = null;
			Input(_ => (refresh = Shown((Application.Current?.MainPage as ContentPage)?.Content) ?? throw new InvalidOperationException("nothing to pull on the screen")).IsRefreshing = true);
			WaitFor(() => !refresh.IsRefreshing, TimeSpan.FromSeconds(30));
		}

		/// <summary>Drags the element showing one text onto the element showing the other.</summary>
		public void Drag(string fromText, string toText) => Input(lines =>
		{
			var source = Up(Find(lines, fromText, l => l.Target != null).Target).FirstOrDefault(v => v.GestureRecognizers.OfType<DragGestureRecognizer>().Any());
			var target = Up(Find(lines, toText, l => l.Target != null).Target).FirstOrDefault(v => v.GestureRecognizers.OfType<DropGestureRecognizer>().Any());
			if (source == null || target == null || !source.SendDragDrop(target))
			{
				throw new InvalidOperationException($"cannot drag \"{fromText}\" onto \"{toText}\"");
			}
		});

		/// <summary>The connected Bluetooth scanner reads this barcode.</summary>
		public void Scan(string barcode)
		{
			if (!BluetoothAdapter.StandIn.Scan(barcode))
			{
				throw new InvalidOperationException("no scanner is connected");
			}
			// the app's classic-scanner loop looks at the socket every 250 ms
			Thread.Sleep(400);
			WaitIdle();
		}

		/// <summary>The camera's next picture is this JPEG file.</summary>
		public void Photo(string jpegPath)
		{
			if (!File.Exists(jpegPath))
			{
				throw new FileNotFoundException($"no file {jpegPath}");
			}
			StandInHost.CameraPhoto = Path.GetFullPath(jpegPath);
		}

		public void Online() => Input(_ => StandInHost.IsOnline = true);

		public void Offline() => Input(_ => StandInHost.IsOnline = false);

		/// <summary>The network drops as the answer to the app's next HTTP request arrives (the app gets that answer, then is offline).</summary>
		public void OfflineOnNextAnswer() => Interlocked.Exchange(ref _dropOnAnswer, 1);

		void Input(Action<List<Line>> action)
		{
			Run(() => action(Read()));
			WaitIdle();
		}

		enum Kind { Text, Button, Input, Toggle, Item, Header }

		sealed class Line
		{
			public Kind Kind;
			public string Label, Value, Hint;
			public bool On, Disabled, Hidden;
			public Element Target;
			public int Layer;
			public ItemsView List;
			public object Item;
		}

		static string Render(Line line) => line.Kind switch
		{
			Kind.Button => $"< {line.Label} >",
			Kind.Input => $"[{line.Label ?? line.Hint}: {line.Value}]",
			Kind.Toggle => (line.On ? "[x]" : "[ ]") + (line.Label == null ? "" : " " + line.Label),
			Kind.Item => "* " + line.Label,
			Kind.Header => $"--- {line.Label} ---",
			_ => line.Label,
		} + (line.Disabled ? " (disabled)" : "");

		static string Name(string text) => Regex.Replace(text ?? "", @"\s+", " ").Trim();

		// icon-font glyphs (private use area) show as {f02a}
		static string Show(string text) => Regex.Replace(text.Trim(), @"[\uE000-\uF8FF]", m => $"{{{(int)m.Value[0]:x4}}}");

		// the matching line of the topmost layer: exact name first, else one containing the text, else for "TEXT #N" the N-th named TEXT
		static Line Find(List<Line> lines, string text, Func<Line, bool> fits, Func<Line, string> alias = null)
		{
			var top = lines.Count == 0 ? 0 : lines.Max(l => l.Layer);
			var candidates = lines.Where(l => l.Layer == top && fits(l)).ToList();
			var names = candidates.Select(l => (Line: l, Names: new[] { Name(l.Label), Name(alias?.Invoke(l)) })).ToList();
			return names.FirstOrDefault(n => n.Names.Any(s => s.Equals(text, StringComparison.OrdinalIgnoreCase))).Line
				?? names.FirstOrDefault(n => n.Names.Any(s => s.Length > 0 && s.Contains(text, StringComparison.OrdinalIgnoreCase))).Line
				?? (Regex.Match(text, @"^(.+) #(\d+)$") is { Success: true } m
					? names.Where(n => n.Names.Any(s => s.Equals(m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))).Select(n => n.Line).ElementAtOrDefault(int.Parse(m.Groups[2].Value) - 1) : null)
				?? throw new InvalidOperationException($"nothing called \"{text}\" on the screen");
		}

		static IEnumerable<View> Up(Element element)
		{
			for (; element != null; element = element.Parent)
			{
				if (element is View view)
				{
					yield return view;
				}
			}
		}

		static bool HasTap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

		// the page's root grid holds the content first, then the overlays and dialogs: each visible one is a layer
		static List<Line> Read()
		{
			var lines = new List<Line>();
			var root = (Application.Current?.MainPage as ContentPage)?.Content;
			var layers = root is Layout grid ? grid.OfType<Element>().ToList() : new List<Element> { root };
			var layer = 0;
			foreach (var element in layers.Where(e => e != null))
			{
				var found = Walk(element);
				if (found.Count == 0)
				{
					continue;
				}
				if (layer > 0)
				{
					found.Insert(0, new Line { Kind = Kind.Header, Label = element.GetType().Name });
				}
				found.ForEach(l => l.Layer = layer);
				lines.AddRange(found);
				layer++;
			}
			return lines;
		}

		static List<Line> Walk(Element element)
		{
			if (element is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 })
			{
				return new List<Line>();
			}
			var lines = element switch
			{
				Label label => string.IsNullOrWhiteSpace(label.Text) ? new List<Line>() : [new Line { Kind = Kind.Text, Label = Show(label.Text), Target = label }],
				InputView input => [new Line
				{
					Kind = Kind.Input, Hint = input.Placeholder, Target = input, Disabled = !input.IsEnabled,
					Value = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text,
				}],
				Button button => [new Line { Kind = Kind.Button, Label = Show(button.Text ?? ""), Target = button, Disabled = !button.IsEnabled }],
				Switch toggle => [new Line { Kind = Kind.Toggle, On = toggle.IsToggled, Target = toggle }],
				LansaVo.Components.CheckBox box => [new Line { Kind = Kind.Toggle, On = box.IsToggled, Target = box, Disabled = !box.IsEnabled }],
				ActivityIndicator { IsRunning: true } spinner => [new Line { Kind = Kind.Text, Label = "(busy)", Target = spinner }],
				Image image => [new Line { Kind = Kind.Text, Label = Picture(image.Source), Target = image }],
				Maui.PDFView.PdfView pdf => Document(pdf),
				ItemsView list => Items(list),
				_ => Merge(element.GetVisualChildren().OfType<Element>().Select(Walk).ToList()),
			};
			// a tappable view that shows one text is a button
			if (element is View view && lines.Count == 1 && lines[0].Kind == Kind.Text && lines[0].Target != null && HasTap(view))
			{
				lines[0].Kind = Kind.Button;
				lines[0].Disabled = !view.IsEnabled;
			}
			return lines;
		}

		// a picture shows as its pixel size, e.g. "(image 280x210)"; "(image)" while it loads (files: in the app package)
		static string Picture(ImageSource source)
		{
			using var stream = (source as StreamImageSource)?.Stream?.Invoke() ?? (source is FileImageSource { File: var file } && File.Exists(file = Path.Combine(AppContext.BaseDirectory, file)) ? File.OpenRead(file) : null);
			using var codec = stream == null ? null : SkiaSharp.SKCodec.Create(stream);
			return codec == null ? "(image)" : $"(image {codec.Info.Width}x{codec.Info.Height})";
		}

		// a PDF shows as "(pdf)" and the lines of text its page draws; "(pdf)" alone while it loads
		static List<Line> Document(Maui.PDFView.PdfView pdf)
		{
			var text = File.Exists(pdf.Uri ?? "") ? File.ReadAllText(pdf.Uri, System.Text.Encoding.Latin1) : "";
			return new[] { "(pdf)" }.Concat(Regex.Matches(text, @"\(((?:\\.|[^\\)])*)\)\s*Tj").Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")))
				.Select(t => new Line { Kind = Kind.Text, Label = t, Target = pdf }).ToList();
		}

		// a field's header label joins its entry or check box; a switch joins the label beside it
		static List<Line> Merge(List<List<Line>> children)
		{
			var lines = new List<Line>();
			for (var i = 0; i < children.Count; i++)
			{
				var one = children[i].Count == 1 ? children[i][0] : null;
				var next = i + 1 < children.Count && children[i + 1].Count == 1 ? children[i + 1][0] : null;
				if (one?.Kind == Kind.Text && next?.Kind is Kind.Input or Kind.Toggle && next.Label == null)
				{
					next.Label = one.Label;
					lines.Add(next);
					i++;
				}
				else if (one?.Kind == Kind.Toggle && one.Label == null && next?.Kind == Kind.Text)
				{
					one.Label = next.Label;
					lines.Add(one);
					i++;
				}
				else
				{
					lines.AddRange(children[i]);
				}
			}
			return lines;
		}

		// one line per item; the lines inside it stay findable (hidden) for taps
		static List<Line> Items(ItemsView list)
		{
			var lines = new List<Line>();
			foreach (var view in list.ItemViews)
			{
				var inner = Walk(view);
				if (inner.Count == 0)
				{
					continue;
				}
				lines.Add(new Line { Kind = Kind.Item, Label = string.Join(" | ", inner.Where(l => !l.Hidden).Select(Render)), Target = view, List = list, Item = view.BindingContext });
				foreach (var line in inner.Where(l => l.List == null))
				{
					line.List = list;
					line.Item = view.BindingContext;
				}
				inner.ForEach(l => l.Hidden = true);
				lines.AddRange(inner);
			}
			return lines;
		}

		/// <summary>The one UI thread: a queue loop that is its own SynchronizationContext.</summary>
		sealed class UIThread : SynchronizationContext
		{
			readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new();
			readonly List<Exception> _errors;
			readonly Thread _thread;
			bool _busy, _stopped;
			long _ticks;

			public UIThread(List<Exception> errors)
			{
				_errors = errors;
				_thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
				_thread.Start();
			}

			// changes with every post and every finished callback; -1 while there is work
			public long Ticks
			{
				get
				{
					lock (_queue)
					{
						return _queue.Count > 0 || _busy ? -1 : _ticks;
					}
				}
			}

			/// <summary>
			/// The base class would return a new context that posts to the thread pool. Returning
			/// this keeps continuations that captured the context on this thread.
			/// </summary>
			public override SynchronizationContext CreateCopy() => this;

			public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state);

			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == _thread)
				{
					d(state);
					return;
				}
				ExceptionDispatchInfo error = null;
				using var done = new ManualResetEventSlim();
				if (!Enqueue(_ =>
				{
					try { d(state); }
					catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
					finally { done.Set(); }
				}, null))
				{
					throw new InvalidOperationException("the phone is off");
				}
				done.Wait();
				error?.Throw();
			}

			bool Enqueue(SendOrPostCallback d, object state)
			{
				lock (_queue)
				{
					if (_stopped)
					{
						return false;
					}
					_queue.Enqueue((d, state));
					_ticks++;
					Monitor.Pulse(_queue);
					return true;
				}
			}

			// runs what is queued, then ends; later posts are dropped
			public void Stop()
			{
				lock (_queue)
				{
					_stopped = true;
					Monitor.Pulse(_queue);
				}
				_thread.Join();
			}

			void Loop()
			{
				SetSynchronizationContext(this);
				while (true)
				{
					(SendOrPostCallback Callback, object State) work;
					lock (_queue)
					{
						while (_queue.Count == 0 && !_stopped)
						{
							Monitor.Wait(_queue);
						}
						if (_queue.Count == 0)
						{
							return;
						}
						work = _queue.Dequeue();
						_busy = true;
					}
					try
					{
						work.Callback(work.State);
					}
					catch (Exception e)
					{
						Console.Error.WriteLine($"app error: {e}");
						lock (_errors) _errors.Add(e);
					}
					finally
					{
						lock (_queue)
						{
							_busy = false;
							_ticks++;
						}
					}
				}
			}
		}
	}
}
