/*
 * Connects a view model to the window. Command-line options are read into the view model, and the
 * view model's events are posted onto the UI dispatcher. Dropped files become list additions or
 * pack and unpack jobs. An inverted binding to IsProcessing disables the whole window while a job
 * runs. TaskExit resets that flag, the progress bar and the wait cursor when a job completes,
 * fails or is cancelled. Closing is deferred while a job runs. It is also deferred while an
 * external tool runs, in which case a one-shot timer closes the window later.
 */
using EpubWriter.Util;
using Lib.App;
using System;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;
using DataGrid = System.Windows.Controls.DataGrid;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;

namespace EpubWriter
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// One-shot delay used by Window_Closing. When an external tool is still running, closing
        /// is postponed, and after 2000 ms this timer closes the window through the dispatcher.
        /// CloseWindow sets it to null, which stops Window_Closing from deferring a second time.
        /// </summary>
        private Timer timer = new Timer(2000);

        readonly MainWindowVM vm;

        public MainWindow()
        {
            InitializeComponent();

            // The config option is applied before the view model is created. The other options
            // write to the view model, so they are applied afterwards in ApplyCommandLine.
            CommandLine commandLine = new CommandLine();
            string arg_config = commandLine.GetValue("config");
            if (!string.IsNullOrEmpty(arg_config))
            {
                AppSettings.InitFilename = arg_config;
            }

            vm = new MainWindowVM();
            this.DataContext = vm;
            this.Title = AppInfo.Instance.Title;

            // These handlers touch UI elements, so each one is posted to the window's Dispatcher
            // instead of running on the raising thread. BeginInvoke returns at once without
            // waiting.
            vm.Error += (ex, b) => this.Dispatcher.BeginInvoke(new Action<Exception, bool>(Error), ex, b);
            vm.Complete += (b) => this.Dispatcher.BeginInvoke(new Action<bool>(Complete), b);
            vm.Canceled += () => this.Dispatcher.BeginInvoke(new Action(TaskExit));
            // QueryCancel alone uses the blocking Invoke, because the yes/no answer is the event's
            // return value. The raising thread waits until the dialog is closed.
            vm.QueryCancel += () => (bool)this.Dispatcher.Invoke(new Func<bool>(QueryCancel));
            vm.StartProgress += (max) => this.Dispatcher.BeginInvoke(new Action<int>(StartProgress), max);
            vm.Progress += ((int value) => this.Dispatcher.BeginInvoke(new Action<int>(Progress), value));

            // The window is enabled only while vm.IsProcessing is false, since BooleanNotConverter
            // inverts the flag.
            System.Windows.Data.Binding Binding() =>
                new System.Windows.Data.Binding("IsProcessing") { Source = vm, Converter = new ValueConverters.BooleanNotConverter() };
            SetBinding(UIElement.IsEnabledProperty, Binding());

            // AutoReset false makes the timer fire once, and it stays disabled until
            // Window_Closing starts it. Elapsed runs on a thread-pool thread, so CloseWindow is
            // posted to the dispatcher.
            timer.BeginInit();
            timer.AutoReset = false;
            timer.Enabled = false;
            timer.Elapsed += ((s, e) => this.Dispatcher.BeginInvoke(new Action(CloseWindow)));
            timer.EndInit();

            // Runs last so that the view model, the bindings and the event handlers all exist
            // before an option can start an EPUB build.
            ApplyCommandLine();
        }

        /// <summary>
        /// Options are applied in this order. The cover option is accepted only if it equals the
        /// FileName of an entry already in vm.CoverImages, and it is checked after the in option
        /// has been loaded. Execute comes last, after every other option has been set.
        /// </summary>
        void ApplyCommandLine()
        {
            CommandLine commandLine = new CommandLine();
            string arg_in = commandLine.GetValue("in");
            string arg_title = commandLine.GetValue("title");
            string arg_creator = commandLine.GetValue("creator");
            string arg_publisher = commandLine.GetValue("publisher");
            string arg_cover = commandLine.GetValue("cover");
            bool arg_horizontaltb = commandLine.HasOption("horizontaltb");
            string arg_execute = commandLine.GetValue("execute");
            bool arg_silent = commandLine.HasOption("silent");

            if (!string.IsNullOrEmpty(arg_in))
            {
                AddFolder(arg_in);
            }

            if (!string.IsNullOrEmpty(arg_title))
            {
                vm.Title = arg_title;
            }

            if (!string.IsNullOrEmpty(arg_creator))
            {
                vm.Creator = arg_creator;
            }

            if (!string.IsNullOrEmpty(arg_publisher))
            {
                vm.Publisher = arg_publisher;
            }

            if (!string.IsNullOrEmpty(arg_cover))
            {
                // CoverImages items are read through dynamic, so each must expose FileName at
                // runtime. An unmatched name leaves vm.CoverImage unchanged.
                if (vm.CoverImages.Cast<dynamic>().Select(x => x.FileName).Contains(arg_cover))
                {
                    vm.CoverImage = arg_cover;
                }
            }

            // horizontaltb is a bare flag: its presence switches to horizontal, and its absence
            // keeps the current orientation.
            if (arg_horizontaltb)
            {
                vm.OrientationVertical = false;
            }

            // The build runs with AutoExecute set. Silent is false when the flag is absent.
            if (!string.IsNullOrEmpty(arg_execute))
            {
                var param = new MainWindowVM.CreateEpubExecuteParam
                {
                    FileName = arg_execute,
                    AutoExecute = true,
                    Silent = arg_silent
                };
                vm.CreateEpubCommand.Execute(param);
            }
        }

        /// <summary>
        /// The timer is disposed and set to null before Close, so Window_Closing, which needs a
        /// non-null timer in order to defer, lets this close go through.
        /// </summary>
        void CloseWindow()
        {
            timer.Close();
            timer = null;
            Close();
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Any file drop on the list is accepted as a copy; other data shows the no-drop cursor.
        /// </summary>
        void DataGrid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Copy;
            }
            e.Handled = true;
        }

        /// <summary>
        /// A CanceledException raised while adding ends the drop quietly, and the finally block
        /// always restores the cursor.
        /// </summary>
        void DataGrid_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    AddFiles(files);
                    e.Handled = true;
                }
            }
            catch (Lib.Types.CanceledException)
            {
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// A single dropped folder or .zip is loaded as a whole. Anything else, including several
        /// folders, goes to vm.AddList unchanged. For example, dropping one folder "book" calls
        /// AddListByFolder(book, false), while dropping a.txt and b.jpg calls AddList with both.
        /// </summary>
        void AddFiles(string[] files)
        {
            if (files.Length == 1)
            {
                string file = files[0];
                if (AddFolder(file))
                    return;
            }

            vm.AddList(files);
        }

        /// <summary>
        /// Returns true when the path was taken as a folder (false is passed to AddListByFolder) or
        /// as a .zip archive (true is passed). The extension test ignores case, so ".ZIP" counts.
        /// Other files and missing paths return false.
        /// </summary>
        bool AddFolder(string file)
        {
            if (Directory.Exists(file))
            {
                vm.AddListByFolder(file, false);
                return true;
            }
            else if (File.Exists(file) && Path.GetExtension(file).ToLower() == ".zip")
            {
                vm.AddListByFolder(file, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// In the column at display index 3, editing is allowed only for rows that have a Path. The
        /// entry must be a text file, or, in layout 1 with GeneratePageFromImage set, an image that
        /// differs from entries.Item3. Anything else is cancelled. Rows without a Path are never
        /// cancelled here.
        /// </summary>
        void DataGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (e.Column.DisplayIndex == 3 && !string.IsNullOrEmpty(vm.ItemList[e.Row.GetIndex()].Path))
            {
                var entries = vm.UpdateEntries();
                var entry = vm.ItemList[e.Row.GetIndex()].NewEntryName1;
                var ext = Path.GetExtension(entry);
                if (vm.Layout == 1 && vm.GeneratePageFromImage &&
                    FileUtil.IsImageExt(ext) && entry != entries.Item3)
                {
                    return;
                }
                else if (FileUtil.IsTextExt(ext))
                {
                    return;
                }

                e.Cancel = true;
            }
        }

        void DataGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // The icon column shows the icon rather than its type name.
            if (e.PropertyName == nameof(ContentItem.Icon))
            {
                var image = new FrameworkElementFactory(typeof(Image));
                image.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding(e.PropertyName));
                e.Column = new DataGridTemplateColumn { CellTemplate = new DataTemplate { VisualTree = image } };
            }
        }

        void DataGrid_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing a cell in display column 3 starts editing at once, which then passes
            // through the checks in DataGrid_BeginningEdit.
            if (e.OriginalSource is DataGridCell cell && cell.Column.DisplayIndex == 3)
            {
                ((DataGrid)sender).BeginEdit(e);
            }
        }

        /// <summary>
        /// When the window is in the normal state, a CreateEpubException shakes the window instead
        /// of opening a dialog. Other errors, or a maximized or minimized window, get a warning
        /// box. If the message equals the ErrorTitle resource, the title box also takes focus.
        /// </summary>
        void ShowError(Exception ex)
        {
            if (ex is CreateEpubException && WindowState == WindowState.Normal)
            {
                double x = this.RestoreBounds.Left;
                // Left moves to x−32, then x+32, then back to x, 30 ms each. Each step starts from
                // the Completed event of the previous one, so the three run in sequence. For
                // example, with x = 100 the window goes to 68, then 132, then 100.
                var ani = new DoubleAnimation[]
                {
                    new DoubleAnimation(x - 32.0, new Duration(TimeSpan.FromMilliseconds(30))),
                    new DoubleAnimation(x + 32.0, new Duration(TimeSpan.FromMilliseconds(30))),
                    new DoubleAnimation(x,        new Duration(TimeSpan.FromMilliseconds(30)))
                };

                ani[0].Completed += (s, e) => this.BeginAnimation(LeftProperty, ani[1]);
                ani[1].Completed += (s, e) => this.BeginAnimation(LeftProperty, ani[2]);
                this.BeginAnimation(LeftProperty, ani[0]);

                if (ex.Message == Properties.Resources.ErrorTitle)
                {
                    TitleText.Focus();
                }
            }
            else
            {
                System.Windows.MessageBox.Show(this, ex.Message, AppInfo.Instance.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Shared cleanup for cancel, error and completion. It runs on the UI thread because every
        /// caller is posted through the dispatcher.
        /// </summary>
        void TaskExit()
        {
            vm.IsProcessing = false;
            ProgressBar.Visibility = Visibility.Hidden;
            ProgressBar.Value = 0;
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// A CanceledException only resets the UI. For other errors, close set to true closes the
        /// window and sets exit code 1; otherwise the error is shown.
        /// </summary>
        void Error(Exception ex, bool close)
        {
            TaskExit();
            if (!(ex is Lib.Types.CanceledException))
            {
                if (close)
                {
                    Close();
                    Environment.ExitCode = 1;
                }
                else
                {
                    ShowError(ex);
                }
            }
        }

        /// <summary>
        /// When close is true the window closes without the completion message.
        /// </summary>
        void Complete(bool close)
        {
            TaskExit();
            if (close)
            {
                Close();
            }
            else
            {
                MessageBox.Show(this, Properties.Resources.MessageComplete, AppInfo.Instance.Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        bool QueryCancel()
        {
            // The dialog is owned by Application.Current.MainWindow, and only Yes returns true.
            return MessageBox.Show(Application.Current.MainWindow,
                Properties.Resources.QuestionCancel, AppInfo.Instance.Title, MessageBoxButton.YesNo, MessageBoxImage.Question)
                        == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Resets the value before showing, so a new job never starts from the previous job's
        /// position.
        /// </summary>
        void StartProgress(int max)
        {
            ProgressBar.Maximum = max;
            ProgressBar.Value = 0;
            ProgressBar.Visibility = Visibility.Visible;
        }

        void Progress(int value)
        {
            ProgressBar.Value = value;
        }

        /// <summary>
        /// While a job runs, closing is refused and ForceQueryCancel is set. If
        /// EpubUtil.ToolRunning is positive and the timer is idle, a MessageWindow is shown, the
        /// timer starts and this close is refused. A second close while the timer is pending goes
        /// through, because timer.Enabled is then true.
        /// </summary>
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (vm.IsProcessing)
            {
                vm.ForceQueryCancel = true;
                e.Cancel = true;
            }
            else if (EpubUtil.ToolRunning > 0 && timer != null && timer.Enabled == false)
            {
                var w = new MessageWindow() { Owner = this };
                w.Show();

                timer.Start();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The pack target accepts exactly one existing directory.
        /// </summary>
        void Pack_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1 && Directory.Exists(files[0]))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }
            e.Handled = true;
        }

        void Pack_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    if (files.Length == 1)
                    {
                        // The call is not awaited, so the finally block restores the cursor as
                        // soon as it returns.
                        EpubUtil.PackAsync(files[0]);
                        e.Handled = true;
                    }
                }
            }
            catch (IOException ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, AppInfo.Instance.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The unpack target accepts exactly one existing file.
        /// </summary>
        void Unpack_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files.Length == 1 && File.Exists(files[0]))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }
            e.Handled = true;
        }

        void Unpack_Drop(object sender, DragEventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    if (files.Length == 1)
                    {
                        // Not awaited, as with PackAsync; the cursor is reset when the call
                        // returns.
                        EpubUtil.UnpackAsync(files[0]);
                        e.Handled = true;
                    }
                }
            }
            catch (IOException ex)
            {
                System.Windows.MessageBox.Show(this, ex.Message, AppInfo.Instance.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Pressing the left button on the panel drags the whole window.
        /// </summary>
        void DockPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
