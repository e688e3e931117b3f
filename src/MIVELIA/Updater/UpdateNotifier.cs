using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MIVELIA.Updater
{
    /// <summary>
    /// Passive, non-blocking notice: a balloon from the AutoCAD status-bar tray, whose whole point is
    /// that it doesn't pull focus. Following the balloon's link (or clicking the tray icon) opens the
    /// details dialog - the single place to act, because once more than one plugin has an update a
    /// per-plugin balloon would stack up.
    /// </summary>
    internal sealed class UpdateNotifier
    {
        /// <summary>
        /// Created on the first Show and kept until no update remains to show.
        /// </summary>
        TrayItem _tray;
        List<AvailableUpdate> _updates = new List<AvailableUpdate>();

        /// <summary>
        /// Expects a non-empty list, because updates[0] is read without a check. Each call replaces
        /// the earlier list and reuses the same tray item.
        /// </summary>
        public void Show(List<AvailableUpdate> updates)
        {
            _updates = updates;
            EnsureTray();

            // Name one, then say how many more - a list of several plugin names is unreadable in a balloon.
            var first = updates[0].DisplayName + " " + updates[0].Latest.Version;
            var text = updates.Count == 1
                ? first
                : first + " và " + (updates.Count - 1) + " plugin khác";

            // When every pending update is queued for install-on-close, say so here too - otherwise
            // this reads like a fresh nag about an update the user just agreed to take after shutdown.
            if (updates.All(MiveliaUpdater.IsQueued))
                text += ". Sẽ tự cài khi đóng AutoCAD.";

            var title = "MIVELIA - Có bản cập nhật mới";
            var balloon = new TrayItemBubbleWindow
            {
                Title = title,
                Text = text,
                IconType = IconType.Information,
                HyperText = "Xem chi tiết",
                HyperLink = updates[0].OpenUrl ?? "",
            };
            balloon.Closed += (s, e) =>
            {
                // Following the hyperlink means the user is interested, so open the dialog.
                if (e.CloseReason == TrayItemBubbleWindowCloseReason.HyperlinkClicked)
                    ShowWindow();
            };
            _tray.ShowBubbleWindow(balloon);
        }

        void EnsureTray()
        {
            // One tray item per notifier, so repeated Show calls don't add more icons.
            if (_tray != null) return;

            _tray = new TrayItem
            {
                ToolTipText = "MIVELIA - Có bản cập nhật plugin (nhấn để xem)",
                Icon = System.Drawing.SystemIcons.Information,
                Visible = true,
            };
            // Any mouse button on the icon opens the dialog.
            _tray.MouseDown += (s, e) => ShowWindow();
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Add(_tray);
            // Update refreshes the status bar so the new item appears.
            Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
        }

        void ShowWindow()
        {
            // Every update was already dismissed, so there is nothing to show.
            if (_updates.Count == 0) return;
            // ShowModalWindow blocks, so the filtering below runs only after the dialog has
            // closed.
            UpdateWindow.ShowDialog(_updates);

            // Once the user has seen the dialog, don't nag this session. Only a *mandatory* update
            // survives, because that's the one that can't wait.
            _updates = _updates.Where(u => u.Mandatory).ToList();

            // Keeping a tray icon around with nothing to show is just clutter in the status bar.
            if (_updates.Count == 0) RemoveTray();
        }

        void RemoveTray()
        {
            if (_tray == null) return;
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.TrayItems.Remove(_tray);
                Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
            }
            catch { /* best effort - the item simply lingers until AutoCAD exits */ }
            // Cleared even when Remove threw, so the next Show builds a fresh item.
            _tray = null;
        }
    }

    /// <summary>
    /// The details dialog: what each plugin has, its release notes, and - where the plugin can be
    /// installed in place - an install-on-close action. Otherwise the option is to open the download
    /// page, and the button is labelled accordingly.
    /// </summary>
    internal sealed class UpdateWindow : System.Windows.Window
    {
        readonly List<AvailableUpdate> _updates;

        /// <summary>Shows the dialog modally over AutoCAD's main window.</summary>
        public static void ShowDialog(List<AvailableUpdate> updates)
        {
            var w = new UpdateWindow(updates);
            // Owned by AutoCAD's main window. false means size and position aren't persisted
            // between openings.
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(
                Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, w, false);
        }

        private UpdateWindow(List<AvailableUpdate> updates)
        {
            _updates = updates;
            Title = "MIVELIA Plugin Updater";
            Width = 520;
            // Width is fixed. Height follows the content up to 640, and the card list's scroller
            // stops at 480, leaving room for the header and buttons.
            SizeToContent = SizeToContent.Height;
            MaxHeight = 640;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;  // over AutoCAD's main window, not the screen
            Background = Bg;
            Foreground = Fg;
            // Kept off the taskbar, so the dialog doesn't add an entry beside AutoCAD's.
            ShowInTaskbar = false;

            var root = new DockPanel { Margin = new Thickness(14) };

            var header = new TextBlock
            {
                Text = updates.Count == 1
                    ? "Có 1 plugin có phiên bản mới"
                    : $"Có {updates.Count} plugin có phiên bản mới",
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 10),
            };
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            // Dock.Bottom buttons must be added BEFORE the filling content, or DockPanel hands
            // them the whole window.
            root.Children.Add(BuildButtons());

            var list = new StackPanel();
            foreach (var u in updates) list.Children.Add(BuildCard(u));

            var scroll = new ScrollViewer
            {
                Content = list,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                MaxHeight = 480,
            };
            root.Children.Add(scroll);

            Content = root;
        }

        System.Windows.UIElement BuildCard(AvailableUpdate u)
        {
            var panel = new StackPanel();

            var title = new TextBlock { FontSize = 14, FontWeight = FontWeights.SemiBold };
            title.Inlines.Add(u.DisplayName + "  ");
            title.Inlines.Add(new Run(u.CurrentVersion + "  →  " + u.Latest.Version) { Foreground = Accent });
            panel.Children.Add(title);

            if (u.Mandatory)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = "Bản cập nhật bắt buộc (phiên bản đang dùng không còn được hỗ trợ)",
                    Foreground = Warn,
                    Margin = new Thickness(0, 2, 0, 0),
                });
            }

            var meta = "";
            if (!string.IsNullOrEmpty(u.Latest.PublishedAt)) meta = "Phát hành: " + u.Latest.PublishedAt;
            // A size of 0 means unknown and is left out. The separator goes in only when a publish
            // date is also shown.
            if (u.Latest.Size > 0)
            {
                if (meta.Length > 0) meta += "  ·  ";
                // Size in MiB with one decimal: 5,767,168 / 1,048,576 = 5.5 MB. The format uses
                // the current culture, so the decimal separator follows the user's locale.
                meta += (u.Latest.Size / 1048576.0).ToString("0.0") + " MB";
            }
            if (meta.Length > 0)
                panel.Children.Add(new TextBlock { Text = meta, Foreground = Muted, Margin = new Thickness(0, 2, 0, 0) });

            if (!string.IsNullOrWhiteSpace(u.Latest.Notes))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = u.Latest.Notes.Trim(),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 0, 0),
                });
            }

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 8, 0, 0),
            };
            panel.Children.Add(actions);
            FillActions(actions, u);

            return new Border
            {
                Background = Card,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 0, 0, 8),
                Child = panel,
            };
        }

        /// <summary>Rebuilds a card's actions. Re-callable so a button can turn back into "cancel"
        /// in place - it's the same spot and the same button shape, so a full window rebuild would
        /// only have thrown away scroll position.</summary>
        void FillActions(StackPanel actions, AvailableUpdate u)
        {
            actions.Children.Clear();

            // Only plugins that can be installed in place get the queue/cancel pair. Others show
            // just the download button, which then gets primary styling.
            if (u.CanAutoInstall)
            {
                if (MiveliaUpdater.IsQueued(u))
                {
                    actions.Children.Add(new TextBlock
                    {
                        Text = "✔ Sẽ cài khi đóng AutoCAD",
                        Foreground = Ok,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 6, 0),
                    });

                    // No escape hatch while mandatory.
                    if (!u.Mandatory)
                    {
                        var undo = MakeButton("Không cài", false);
                        undo.Margin = new Thickness(0, 0, 6, 0);
                        undo.Click += (s, e) =>
                        {
                            MiveliaUpdater.CancelInstall(u);
                            // Rebuild just this row so it shows the un-queued state again.
                            FillActions(actions, u);
                        };
                        actions.Children.Add(undo);
                    }
                }
                else
                {
                    var inplace = MakeButton("Cài khi đóng CAD", true);
                    inplace.Margin = new Thickness(0, 0, 6, 0);
                    inplace.ToolTip = "Tải sẵn bản mới, tự cài sau khi thoát AutoCAD";
                    inplace.Click += (s, e) =>
                    {
                        MiveliaUpdater.QueueInstall(u);
                        FillActions(actions, u);  // now shows the queued state + a cancel
                    };
                    actions.Children.Add(inplace);
                }
            }

            // A secondary path for anyone who wants the installer right now.
            var download = MakeButton("Tải bộ cài", !u.CanAutoInstall);
            download.Margin = new Thickness(0);
            download.ToolTip = "Mở trang tải bộ cài để tự cài thủ công";
            // Disabled when no download URL is known.
            download.IsEnabled = !string.IsNullOrEmpty(u.OpenUrl);
            download.Click += (s, e) =>
            {
                try { MiveliaUpdater.OpenDownload(u); }
                catch (Exception ex)
                {
                    // A failure to open the page is shown in a message box owned by this dialog.
                    System.Windows.MessageBox.Show(this, ex.Message, Title);
                    return;
                }
                // The dialog deliberately stays open.
            };
            actions.Children.Add(download);
        }

        System.Windows.UIElement BuildButtons()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 6, 0, 0),
            };
            DockPanel.SetDock(panel, Dock.Bottom);

            // Snapshot up front: each card replaces its own button when it's un-queued, which would
            // otherwise change what this list enumerates mid-loop.
            var optional = _updates.Where(u => !u.Mandatory).ToList();

            var skip = MakeButton("Bỏ qua bản này", false);
            // Mandatory updates can't be skipped, so the button is disabled when every update is
            // mandatory.
            skip.IsEnabled = optional.Count > 0;
            skip.ToolTip = "Không nhắc lại và không cài các phiên bản này (bản bắt buộc vẫn được nhắc)";
            // Skip records every optional update, then closes the dialog.
            skip.Click += (s, e) => { optional.ForEach(MiveliaUpdater.SkipVersion); Close(); };
            panel.Children.Add(skip);

            var later = MakeButton("Nhắc sau 1 ngày", false);
            // Remind-later applies to every update, mandatory ones included.
            later.Click += (s, e) => { _updates.ForEach(u => MiveliaUpdater.RemindLater(u, TimeSpan.FromDays(1))); Close(); };
            panel.Children.Add(later);

            var close = MakeButton("Đóng", false);
            // IsCancel makes Escape close the dialog as well.
            close.IsCancel = true;
            close.Click += (s, e) => Close();
            panel.Children.Add(close);

            return panel;
        }

        static Button MakeButton(string text, bool primary)
        {
            return new Button
            {
                Content = text,
                Padding = new Thickness(12, 4, 12, 4),
                Margin = new Thickness(6, 0, 0, 0),
                Background = primary ? Accent : Card,
                Foreground = Fg,
                BorderBrush = primary ? Accent : Muted,
            };
        }

        static readonly System.Windows.Media.Brush Bg = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x2b, 0x2b, 0x2b));
        static readonly System.Windows.Media.Brush Card = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3a, 0x3a, 0x3a));
        static readonly System.Windows.Media.Brush Fg = System.Windows.Media.Brushes.WhiteSmoke;
        static readonly System.Windows.Media.Brush Muted = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xb0, 0xb0, 0xb0));
        static readonly System.Windows.Media.Brush Accent = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x2d, 0x8c, 0xeb));
        // Orange for "needs attention", green for "ready".
        static readonly System.Windows.Media.Brush Warn = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xe8, 0xa3, 0x3d));
        static readonly System.Windows.Media.Brush Ok = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x5c, 0xc9, 0x6b));
    }
}
