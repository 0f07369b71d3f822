/*
 * Turns this window into a replacement desktop shell. The first line of System32\systemdata.dat
 * gives a root folder, and all per-user data files are read under Root\Users\<user>. On
 * construction it starts a command to force-end explorer.exe, shows the user icon, fills the start
 * menu from startmenudata.dat and lays out icons from Desktop.dat. A one-second dispatcher timer
 * then refreshes the clock and rebuilds the taskbar from processes that own a main window. The
 * same tick rebuilds the desktop unless an icon is being dragged. The drag handlers share
 * isDragging, draggedElement and mouseOffset, and on release they write the icon's new position
 * back to Desktop.dat so the next rebuild keeps it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using Panel = System.Windows.Controls.Panel;
using Application = System.Windows.Application;
using DragEventArgs = System.Windows.DragEventArgs;
using Button = System.Windows.Controls.Button;
using System.Diagnostics;
using Point = System.Windows.Point;
using System.Windows.Interop;
using TextBox = System.Windows.Controls.TextBox;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
namespace pexplorel
{
    public partial class MainWindow : Window {
        /// <summary>
        /// Win32 values for SetWindowPos. HWND_BOTTOM as the insert-after handle puts the window at
        /// the bottom of the Z order, and the flags keep its position and size unchanged without
        /// activating it.
        /// </summary>
        private static readonly IntPtr HWND_BOTTOM = new IntPtr(1);
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOACTIVATE = 0x0010;

        public ObservableCollection<string> FolderItems { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// Native calls used to keep this window behind other windows and to bring a taskbar
        /// application's window forward.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        /// <summary>
        /// Flipped by startbutton. It starts false, so the constructor hides the menu before any
        /// tiles are added.
        /// </summary>
        private bool isStartMenuVisible = false;
        string user = "TestUser";
        /// <summary>
        /// Field initializers run before the constructor body, so this file must exist when the
        /// window is created. The relative path is resolved against the current working directory,
        /// and an empty file throws on [0].
        /// </summary>
        string path = File.ReadAllLines(@"System32\systemdata.dat")[0];
        string userpath;
        /// <summary>
        /// Drag state shared by the three Element_ mouse handlers. isDragging also stops timer_Tick
        /// from clearing the desktop, which would throw away the button being moved.
        /// </summary>
        private bool isDragging = false;
        private Point mouseOffset;
        private UIElement draggedElement;


        public MainWindow()
        {
            InitializeComponent();
          
            // SendToBack needs the window handle, which exists by Loaded. Repeating it on
            // Activated pushes the window back down whenever it gets focus, so it stays beneath
            // application windows.
            Loaded += (s, e) => SendToBack();
            Activated += (s, e) => SendToBack();
            userpath = Path.Combine(path, "Users", user);
            username.Text = user;

            // /k keeps the console open after taskkill runs, and /F forces every explorer.exe
            // instance to end.
            Process.Start("cmd", "/k Taskkill /IM explorer.exe /F");


            string iconPath = Path.Combine(userpath, "Appdata", "data", "usericon.png");
            if (File.Exists(iconPath))
            {
                // UriKind.Absolute requires iconPath to be rooted, which holds only when the
                // folder read from systemdata.dat is absolute.
                usericon.Source = new BitmapImage(new Uri(iconPath, UriKind.Absolute));
            }
            else
            {
                MessageBox.Show("Иконка пользователя не найдена."+ iconPath);
            }









            // DispatcherTimer raises Tick on the UI thread, so the handler can update controls
            // directly.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0,0,1);
            timer.Start();


            int index = 0;
            // The hidden menu keeps its place in layout; it is only transparent and ignores
            // clicks.
            SetStartMenuVisibility(isStartMenuVisible);
            // Each line is name*exePath*deletePath. A line with fewer than three fields throws
            // here and stops construction. index counts every line read, including lines AddApp
            // skips.
            foreach (var line in File.ReadLines(Path.Combine(userpath, "Appdata", "data", "startmenudata.dat")))
            {
                string [] fields = line.Split('*');
                AddApp(fields[0], fields[1], fields[2],index);
                index++;
            }
           LoadDesktop();
        }
        void SendToBack() {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SetWindowPos(handle, HWND_BOTTOM, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE); // Отправка на задний план 
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            DateTime dateTime = DateTime.Now;

            // The taskbar is cleared and rebuilt from scratch on every tick.
            LoadRunningApps();

            // HH gives 24-hour time, so two in the afternoon shows as 14:00; the date shows day,
            // month and four-digit year separated by dots.
            time.Text = dateTime.ToString("HH:mm");
            date.Text =dateTime.ToString("dd.MM.yyyy");
            if (!isDragging) LoadDesktop(); // не пересобираем рабочий стол во время перетаскивания
        }

        private void shutdown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
                     
                // /s shuts down, /f closes running applications without waiting, and /t 0 removes
                // the delay.
                Process.Start("shutdown", "/s /f /t 0");
            
        }
        private void exittowindows(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // Restarting explorer.exe before Environment.Exit brings back the shell that the
            // constructor ended; Exit then ends this process at once.
            Process.Start(@"C:\Windows\explorer.exe");// вернуть обратно проводник Windows
            Environment.Exit(0);
        }
        private void reboot(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
            // /r restarts the machine with the same forced, immediate options as shutdown.
            Process.Start("shutdown", "/r /f /t 0");
            
        }
        private void hibernate(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            // /h hibernates without a timeout.
            Process.Start("shutdown", "/h");
            
        }


        private void SetStartMenuVisibility(bool isVisible)
        {
            // Lowering opacity alone would leave the invisible menu catching clicks, so hit
            // testing is switched together with it.
            startmenu.IsHitTestVisible = isVisible;
            startmenu.Opacity = isVisible ? 1 : 0;
        }


        private void startbutton(object sender, MouseButtonEventArgs e)
        {
            isStartMenuVisible = !isStartMenuVisible;
            SetStartMenuVisibility(isStartMenuVisible);
        }
        /// <summary>
        /// Adds one start menu tile to AppPanel for an executable and silently skips entries whose
        /// exePath no longer exists. A left click runs the executable, and the context menu offers
        /// Open and Delete.
        /// </summary>
        private void AddApp(string name, string exePath, string deletePath,int index)
        {
            if (!File.Exists(exePath)) return;

            // Получаем иконку из EXE
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath);
            // Int32Rect.Empty converts the whole icon image, which is then shown at 48x48 in the
            // tile.
            BitmapSource source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            // Контейнер для приложения
            Border container = new Border
            {
                Width = 95,
                Height = 100,
                Background = new SolidColorBrush(Color.FromRgb(50, 50, 50)),
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(10),
                Effect = new DropShadowEffect
                {
                    BlurRadius = 5,
                    ShadowDepth = 2,
                    Opacity = 0.5
                }
            };

            // Содержимое: иконка и текст
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            };

            Image img = new Image
            {
                Source = source,
                Width = 48,
                Height = 48,
                Margin = new Thickness(0, 10, 0, 5)
            };

            TextBlock txtBlock = new TextBlock
            {
                Text = name,
                Foreground = Brushes.White,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                FontSize = 14
            };

            // Подсветка при наведении
            container.MouseEnter += (s, e) => container.Background = new SolidColorBrush(Color.FromRgb(70, 70, 70));
            // Leaving the tile restores the same gray the container was created with.
            container.MouseLeave += (s, e) => container.Background = new SolidColorBrush(Color.FromRgb(50, 50, 50));
            // A left click anywhere on the tile starts the executable, the same as the Open menu
            // item.
            container.MouseLeftButtonDown += (s, e) => Process.Start(exePath);
            // Контекстное меню

            ContextMenu contextMenu = new ContextMenu
            {
                Background = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            

            // Пункт меню "Открыть"
            MenuItem openMenuItem = new MenuItem
            {
                Header = "Открыть"
            };
            openMenuItem.Click += (s, e) => Process.Start(exePath);

            

            // Пункт меню "Удалить"
            MenuItem deleteMenuItem = new MenuItem
            {
                Header = "Удалить",
                Foreground = Brushes.Red
            };
            // Acts only after a Yes answer. deletePath is started first; if starting it throws,
            // the outer catch reports it and neither the data file nor the tile is changed.
            deleteMenuItem.Click += (s, e) =>
            {
                if (MessageBox.Show($"Удалить {name}?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    try
                    {

                        Process.Start(deletePath);
                        try {
                            // Полный путь к файлу startmenudata.dat
                            List<string> array = new List<string>(File.ReadAllLines(Path.Combine(userpath, "Appdata", "data", "startmenudata.dat")));
                            // Ищем строку плитки по её полям: индекс с запуска сдвигается после удалений
                            index = array.IndexOf($"{name}*{exePath}*{deletePath}");
                            
                            // Проверяем, что индекс находится в пределах списка
                            if (index >= 0 && index < array.Count)
                            {
                                // Удаляем строку по индексу
                                array.RemoveAt(index);
                            }
                            else
                            {
                                // This return leaves the whole handler, so when no line matches
                                // exactly the tile also stays on screen.
                                return;
                            }


                            // Записываем обновленный список обратно в файл
                            File.WriteAllLines(Path.Combine(userpath, "Appdata", "data", "startmenudata.dat"), array);
                        }
                        catch (Exception ex)
                        {
                            // After this message, execution continues and removes the tile, so the
                            // tile disappears even when the file was not rewritten.
                            MessageBox.Show("Ошибка: " + ex.Message);
                        }
                        AppPanel.Children.Remove(container);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ошибка удаления: " + ex.Message);
                    }
                }
            };
            

            contextMenu.Items.Add(openMenuItem);
            contextMenu.Items.Add(deleteMenuItem);
            container.ContextMenu = contextMenu;


            panel.Children.Add(img);
            panel.Children.Add(txtBlock);
            container.Child = panel;
            AppPanel.Children.Add(container);
        }






        /// <summary>
        /// Stores the press point relative to the element, so later moves keep the same grab point
        /// under the cursor. Capturing the mouse keeps move and release events coming to this
        /// element even when the pointer leaves it.
        /// </summary>
        private void Element_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UIElement element = sender as UIElement;
            if (element != null)
            {
                isDragging = true;
                draggedElement = element;
                mouseOffset = e.GetPosition(element);
                element.CaptureMouse();
            }
        }

        private void Element_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging && draggedElement != null)
            {
                // The position is measured on the desktop canvas and shifted back by the grab
                // offset. With the pointer at (300,200) and an offset of (20,15), the icon's
                // top-left lands at (280,185).
                Point newPosition = e.GetPosition(desktop);
                Canvas.SetLeft(draggedElement, newPosition.X - mouseOffset.X);
                Canvas.SetTop(draggedElement, newPosition.Y - mouseOffset.Y);
            }
        }

        private void Element_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is cleared first so the next tick can rebuild the desktop again.
            isDragging = false;
            if (draggedElement != null)
            {
                draggedElement.ReleaseMouseCapture();
                // Сохраняем новое положение значка в его строке Desktop.dat
                string desktopFile = Path.Combine(userpath, "Desktop.dat");
                string[] lines = File.ReadAllLines(desktopFile);
                // Tag holds the file path set in LoadDesktop. Only the first line whose first '*'
                // field equals it is updated, so duplicate entries for one path leave the later
                // ones unchanged.
                string iconPath = (string)((FrameworkElement)draggedElement).Tag;
                int index = Array.FindIndex(lines, l => l.Split('*')[0] == iconPath);
                if (index >= 0)
                {
                    // Convert.ToInt32 rounds the double coordinates to whole pixels (280.6 becomes
                    // 281). The line is rewritten as path*left*top, which drops any further
                    // fields.
                    lines[index] = $"{iconPath}*{Convert.ToInt32(Canvas.GetLeft(draggedElement))}*{Convert.ToInt32(Canvas.GetTop(draggedElement))}";
                    File.WriteAllLines(desktopFile, lines);
                }
                draggedElement = null;
            }
        }
        /// <summary>
        /// Rebuilds every desktop icon from Desktop.dat, whose lines are path*left*top. Missing
        /// coordinates default to "0", so a line holding only a path lands in the canvas's top-left
        /// corner. Lines or icons that fail are written to the console and skipped, and the rest
        /// still load.
        /// </summary>
        private void LoadDesktop()
        {
            // Чтение данных из файла
            var lines = File.ReadAllLines(Path.Combine(userpath, "Desktop.dat"));
            var data = new List<Tuple<string, string, string>>();

            foreach (var line in lines)
            {
                try
                {
                    var parts = line.Split('*');
                    data.Add(new Tuple<string, string, string>(
                       parts[0],
                        parts.Length > 1 ? parts[1] : "0",
                        parts.Length > 2 ? parts[2] : "0"
                    ));
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Ошибка при разборе строки: {line}. Сообщение: {ex.Message}");
                }
            }

            // Очистка рабочего стола
            desktop.Children.Clear();

            foreach (var item in data)
            {
                try
                {
                    // Создание кнопки
                    var button = new Button
                    {
                        // Устанавливаем иконку для кнопки
                        Content = new StackPanel
                        {
                            Orientation = Orientation.Vertical,
                            Children =
                        {
                            new Image
                            {
                                // ExtractAssociatedIcon returns the icon Windows associates with
                                // the file. The caption below it is the last backslash-separated
                                // part of the path, which is the file name.
                                Source = Imaging.CreateBitmapSourceFromHIcon(
                                    item.Item1 != null ? System.Drawing.Icon.ExtractAssociatedIcon(item.Item1).Handle : IntPtr.Zero,
                                    Int32Rect.Empty,
                                    BitmapSizeOptions.FromEmptyOptions()
                                ),
                                Width = 40,
                                Height = 40,
                                Margin = new Thickness(5)
                            },
                            new TextBlock
                            {
                                Text =item.Item1.Split('\\')[item.Item1.Split('\\').Length-1],
                                Foreground = Brushes.Black,
                                FontSize = 10,
                                TextAlignment = TextAlignment.Center
                            }
                        }
                        },
                        Background = Brushes.Transparent, // Прозрачный фон кнопки
                        BorderBrush = Brushes.Transparent, // Убираем границу кнопки
                        Padding = new Thickness(5),
                        Width = 80,
                        Height = 80
                    };

                    // Добавляем действия при нажатии на кнопку
                    button.Click += (sender, e) => Process.Start(item.Item1);
                    // Button сам помечает нажатие и отпускание левой кнопки обработанными, поэтому ловим и обработанные
                    button.AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(Element_MouseDown), true);
                    button.MouseMove += (sender, e) => Element_MouseMove(sender, e);
                    button.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(Element_MouseUp), true);

                    // Устанавливаем позицию
                    Canvas.SetLeft(button, Convert.ToInt32(item.Item2));
                    // A non-numeric coordinate makes Convert.ToInt32 throw FormatException, so
                    // that icon is logged and left off the desktop.
                    Canvas.SetTop(button, Convert.ToInt32(item.Item3));
                    button.Tag = item.Item1; // путь файла: по нему находим строку в Desktop.dat

                    // Добавляем кнопку на рабочий стол
                    desktop.Children.Add(button);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Ошибка при создании кнопки для файла {item.Item1}. Сообщение: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Converts a GDI icon into a WPF image by saving it into a memory stream and decoding it
        /// from there.
        /// </summary>
        private System.Windows.Media.ImageSource ConvertIconToImageSource(System.Drawing.Icon icon)
        {
            using (var stream = new MemoryStream())
            {
                icon.Save(stream);
                // Save leaves the stream position at the end, so it is rewound for the decoder to
                // read from the start.
                stream.Seek(0, SeekOrigin.Begin);
                var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                // OnLoad makes the decoder read all data during EndInit, so the bitmap stays
                // usable after the using block disposes the stream.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                return bitmapImage;
            }
        }

        /// <summary>
        /// Creates one taskbar button per process with a nonzero MainWindowHandle, meaning it has a
        /// main window. If building a button throws, the empty catch skips that process.
        /// </summary>
        private void LoadRunningApps()
        {
            TaskbarPanel.Children.Clear();

            var runningProcesses = Process.GetProcesses()
                .Where(p => p.MainWindowHandle != IntPtr.Zero);

            foreach (var process in runningProcesses)
            {
                try
                {
                    Button appButton = new Button
                    {
                        Content = new StackPanel
                        {
                            Orientation = Orientation.Vertical,
                            Children =
                            {
                                new Image
                                {
                                    Source = GetAppIcon(process),
                                    Width = 32,
                                    Height = 32,
                                    Margin = new Thickness(5)
                                }
                               
                            }
                        },
                        Background = Brushes.Transparent,
                        BorderBrush = Brushes.Transparent,
                        Padding = new Thickness(5),
                        Width = 60,
                        Height = 60
                    };

                    // Clicking brings the captured process's main window forward.
                    appButton.Click += (s, e) => SwitchToAppWindow(process);
                    TaskbarPanel.Children.Add(appButton);
                }
                catch
                {
                    // Игнорируем процессы без доступа
                }
            }
        }

        private void SwitchToAppWindow(Process process)
        {
            SwitchToApp(process.MainWindowHandle);
            // Command 1 is SW_SHOWNORMAL, which restores a minimized window to its normal size and
            // position.
            ShowWindow(process.MainWindowHandle,1);
        }

        /// <summary>
        /// Takes the icon from the process's main module file. Reading MainModule can throw for
        /// processes this one cannot open; the catch then shows the file name and returns null, so
        /// the button gets no image.
        /// </summary>
        private ImageSource GetAppIcon(Process process)
        {
            try
            {
                return Imaging.CreateBitmapSourceFromHIcon(
                    process.MainModule.FileName != null
                        ? System.Drawing.Icon.ExtractAssociatedIcon(process.MainModule.FileName).Handle
                        : System.IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions()
                );
            }
            catch {
                MessageBox.Show(process.MainModule.FileName);
               
                return null;
            }
        }
        private void SwitchToApp(IntPtr hWnd)
        {
           
            // A zero handle is skipped, so no foreground call is made when the process has no
            // window handle.
            if (hWnd != IntPtr.Zero)
                SetForegroundWindow(hWnd);
        }
    }
       
}
