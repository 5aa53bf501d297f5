/*
 * Shows a modal WPF error window with a main message, optional details and call stack on two tabs,
 * and a toggle button that animates the window height between collapsed and expanded sizes. The
 * static Show builds an instance, fills its text from the arguments and localized resources, and
 * disables the toggle unless both details and call stack are present. The warning icon is decoded
 * once from an embedded resource and shared by every instance through a static field.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MinoTia.aFine.Utils.Controls;

namespace MinoTia.aFine.Utils
{
    public partial class ErrorMessageBox : MyChildWindow
    {
        #region Static Variables
        /// <summary>
        /// Cached warning icon, null until the first constructor call loads it; every later window
        /// reuses the same bitmap.
        /// </summary>
        private static BitmapImage bmpWarning = null;

        // 展開/収縮で使う高さ
        private static DoubleAnimation daExpand = new DoubleAnimation(280, TimeSpan.FromSeconds(0.1))
            {AccelerationRatio = 0.3, DecelerationRatio = 0.7};

        /// <summary>
        /// Both animations are static and shared by all windows: each drives Height to a fixed
        /// target (280 expanded, 108 collapsed) over 0.1 seconds, speeding up for the first 30% and
        /// slowing for the last 70%.
        /// </summary>
        private static DoubleAnimation daContract = new DoubleAnimation(108, TimeSpan.FromSeconds(0.1))
            {AccelerationRatio = 0.3, DecelerationRatio = 0.7};
        #endregion

        #region Properties
        /// <summary>
        /// エラーメッセージの取得/設定を行います。
        /// </summary>
        public string ErrorMessage
        {
            // These properties read and write the named XAML elements directly, so they hold no
            // state of their own.
            get { return tbMainMessage.Text; }
            set { tbMainMessage.Text = value; }
        }

        /// <summary>
        /// エラーメッセージ（詳細）の取得/設定を行います。
        /// </summary>
        public string ErrorDetails
        {
            get { return tbMessageDetails.Text; }
            set { tbMessageDetails.Text = value; }
        }

        /// <summary>
        /// エラーのコールスタックの取得/設定を行います。
        /// </summary>
        public string ErrorCallStack
        {
            get { return tbStack.Text; }
            set { tbStack.Text = value; }
        }

        /// <summary>
        /// タブ1のヘッダテキストの取得/設定を行います。
        /// </summary>
        public string Tab1HeaderText
        {
            get { return tab1.Header.ToString(); }
            set { tab1.Header = value; }
        }

        /// <summary>
        /// タブ2のヘッダテキストの取得/設定を行います。
        /// </summary>
        public string Tab2HeaderText
        {
            get { return tab2.Header.ToString(); }
            set { tab2.Header = value; }
        }

        /// <summary>
        /// 詳細ボタンのヘッダテキストの取得/設定を行います。
        /// </summary>
        public string DetailsButtonText
        {
            get { return tbDetails.Content.ToString(); }
            set { tbDetails.Content = value; }
        }
        #endregion

        #region Constructor
        public ErrorMessageBox()
        {
            // Set before InitializeComponent, so any values given in the XAML markup are applied
            // afterwards and take precedence.
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            InitializeComponent();

            // Only the first construction loads the icon; the static field skips this block
            // afterwards.
            if (bmpWarning == null)
            {
                var stream = Application.GetResourceStream(new Uri("aFine.Utils;component/Controls/Resources/warning_64.png", UriKind.Relative));
                // ums is the same object as stream.Stream, so the close and dispose calls below
                // all act on one stream.
                var ums = stream.Stream;

                // 位置を戻す
                ums.Position = 0;

                bmpWarning = new BitmapImage();
                bmpWarning.BeginInit();
                bmpWarning.StreamSource = ums;
                // Decoded now, since the stream is closed below.
                bmpWarning.CacheOption = BitmapCacheOption.OnLoad;
                bmpWarning.EndInit();

                // 解放する
                stream.Stream.Close();
                stream.Stream.Dispose();
                ums.Close();
                ums.Dispose();
            }

            // Each window only points its image at the shared bitmap, so no per-window decoding
            // happens.
            imgWarning.Source = bmpWarning;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// ボタンが押されたときに発生します。
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing ends the ShowDialog call in ShowWindow, which returns control to the caller
            // of Show.
            Close();
        }

        /// <summary>
        /// 詳細ボタンがチェックされたときに発生します。
        /// </summary>
        private void tbDetails_Checked(object sender, RoutedEventArgs e)
        {
            // SnapshotAndReplace starts from the current animated height, so toggling
            // mid-animation continues smoothly instead of jumping.
            BeginAnimation(HeightProperty, daExpand, HandoffBehavior.SnapshotAndReplace);
        }

        /// <summary>
        /// 詳細ボタンがチェック解除されたときに発生します。
        /// </summary>
        private void tbDetails_Unchecked(object sender, RoutedEventArgs e)
        {
            BeginAnimation(HeightProperty, daContract, HandoffBehavior.SnapshotAndReplace);
        }
        #endregion

        #region Static members
        /// <summary>
        /// ErrorMessageBoxウィンドウを表示します。
        /// </summary>
        /// <param name="messageBoxText">メッセージ本文</param>
        /// <param name="messageDetails">メッセージ詳細部（オプション）</param>
        /// <param name="callStack">コールスタック（オプション）</param>
        public static void Show(string messageBoxText, string messageDetails = null, string callStack = null)
        {
            var box = new ErrorMessageBox();
            box.ErrorMessage = messageBoxText;
            box.ErrorDetails = messageDetails;
            box.ErrorCallStack = callStack;
            box.Title = Properties.Resources.ErrorMessageBox_Caption;
            // The label text goes to tbDetailsText, not through DetailsButtonText, which sets the
            // toggle's Content instead.
            box.tbDetailsText.Text = Properties.Resources.ErrorMessageBox_DetailsButton;
            box.tab1.Header = Properties.Resources.ErrorMessageBox_Tab1;
            box.tab2.Header = Properties.Resources.ErrorMessageBox_Tab2;

            // 詳細またはコールスタックが空のときは、ボタンを無効に
            if ((string.IsNullOrEmpty(messageDetails)) || (string.IsNullOrEmpty(callStack)))
            {
                // Both parts are required: for example, details "x" with a null call stack still
                // disables the toggle, so the window stays collapsed.
                box.tbDetails.IsEnabled = false;
            }

            box.ShowWindow();
        }

        /// <summary>
        /// このウィンドウを表示します。メッセージの存在をチェックする必要はありません。
        /// </summary>
        internal void ShowWindow()
        {
            // ShowDialog blocks until the window closes, making Show synchronous for its caller.
            ShowDialog();
        }
        #endregion

    }
}
