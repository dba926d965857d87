/*
 * Drives a game installer window. At startup and on Refresh, it downloads a newline-separated
 * version list from the configured DownloadUrl and fills the combo box, with the first line
 * preselected as the newest. An Install click builds a zip URL from the selected index and opens a
 * fresh progress window. Install then downloads the archive and extracts it into the folder typed
 * in the path box, overwriting existing files so the same path serves for updates. The shared
 * versionList array links the two steps: combo item positions match array indexes. On success both
 * windows close; on a download failure a message box appears and the progress window stays open.
 */
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace WpfApp1
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Replaced on each Install click; Install writes stage text and values into it and closes
        /// it only on success.
        /// </summary>
        ProgressWindow progressWindow;
        // 通信は一つのクライアントで行う
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Raw lines of index.txt in server order; null until the first successful refresh, which
        /// InstallButton_Click checks before indexing.
        /// </summary>
        string[] versionList;
        public MainWindow()
        {
            InitializeComponent();
            // Not awaited, so the window appears at once and the combo box fills later, when the
            // download completes.
            RefreshVersions();
            // ExpandEnvironmentVariables resolves the 32-bit Program Files folder to build the
            // default install path.
            var folder = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
            PathTextBox.Text = $@"{folder}\ゲーム開発部\";
        }

        /// <summary>
        /// Uses async void so the constructor and the Refresh button can start it. Errors go only
        /// to the console and return early, leaving the previous list and combo items unchanged.
        /// </summary>
        private async void RefreshVersions()
        {
            HttpResponseMessage response;
            try
            {
                response = await client.GetAsync(ConfigurationManager.AppSettings["DownloadUrl"] + "index.txt");
            }
            catch (HttpRequestException ex)
            {
                // 通信エラーもコンソールに出力
                Console.WriteLine($"Failed to get version info. {ex.Message}");
                return;
            }
            if (response.IsSuccessStatusCode == false)
            {
                // エラーをコンソールに出力
                Console.WriteLine($"Failed to get version info. Status code: {response.StatusCode}");
                return;
            }
            var content = await response.Content.ReadAsStringAsync();
            Console.WriteLine(content);
            // Splitting on both separators handles CRLF and LF files alike. Empty entries are
            // kept, so array positions stay aligned with combo indexes.
            versionList = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // バージョン情報をComboBoxに格納
            Versions.Items.Clear();
            foreach (var version in versionList)
            {
                var item = new System.Windows.Controls.ComboBoxItem();
                item.Content = version;
                // Compared by value, so the first line gets the display suffix and becomes the
                // selection. The suffix lives only in the item content; the download URL uses the
                // raw array entry.
                if (version == versionList[0])
                {
                    item.Content += "（最新版）";
                    Versions.SelectedValue = item;
                }
                Versions.Items.Add(item);
            }
        }

        /// <summary>
        /// ゲームをインストールする
        /// </summary>
        /// <param name="from">ダウンロード元</param>
        /// <param name="to">フォルダのパス</param>
        private async Task Install(string from, string to)
        {
            Console.WriteLine($"Installing {from} to {to}");
            // プログレスバーの値を設定
            progressWindow.InstallProgress.Value = 0;
            progressWindow.ProgressText.Content = $"ダウンロード中... {from}";
            // ダウンロード
            HttpResponseMessage response;
            try
            {
                response = await client.GetAsync(from);
            }
            catch (HttpRequestException ex)
            {
                // 通信エラーの場合も同じく終了
                Console.WriteLine($"Failed to download the game file. {ex.Message}");
                MessageBox.Show(progressWindow, "ゲームファイルのダウンロードに失敗しました。\n" + ex.Message, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (response.IsSuccessStatusCode == false)
            {
                // エラーの場合はコンソールに出力し、終了
                Console.WriteLine($"Failed to download the game file. Status code: {response.StatusCode}");
                MessageBox.Show(progressWindow, "ゲームファイルのダウンロードに失敗しました。\nHTTP Status code: " + response.StatusCode, "エラー", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // プログレスバーの値を設定
            progressWindow.InstallProgress.Value = 33;
            progressWindow.ProgressText.Content = $"保存中... {to}";
            // ZIPファイルを読み込む
            var content = await response.Content.ReadAsStreamAsync();

            // Directory.GetParent throws on an empty path; a root path has no parent, so the root
            // itself is checked.
            var parent = Directory.GetParent(to)?.FullName ?? to;
            Console.WriteLine(parent);
            if (Directory.Exists(parent) == false)
            {
                Console.WriteLine("Directory not found");
            }
            // プログレスバーの値を設定
            progressWindow.InstallProgress.Value = 66;
            progressWindow.ProgressText.Content = $"解凍中... {to}";
            // 解凍（アップデートでは既存のファイルを上書き）
            using (var archive = new ZipArchive(content))
            {
                foreach (var entry in archive.Entries)
                {
                    // FullName keeps the archive's folder structure: an entry data/a.png under
                    // C:\Games\ lands in the data subfolder there.
                    var path = Path.Combine(to, entry.FullName);
                    // Creates any missing parent folders first, because ExtractToFile writes only
                    // the file itself.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // フォルダの項目は作るだけ
                    if (entry.Name != "")
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
            // プログレスバーの値を設定
            progressWindow.InstallProgress.Value = 100;
            progressWindow.ProgressText.Content = $"完了";
            // 完了メッセージを出す
            MessageBox.Show(progressWindow, "インストールが完了しました。楽しんでね～", "インストール完了", MessageBoxButton.OK, MessageBoxImage.Information);
            // Both windows close only on this success path; the early returns above leave the
            // progress window open with its last message.
            progressWindow.Close();
            Close();
        }

        private async void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks before a list has loaded or when nothing is selected. SelectedIndex
            // maps straight into versionList because the items were added in array order.
            if (versionList == null || Versions.SelectedIndex < 0 || Versions.SelectedIndex >= versionList.Length)
            {
                return;
            }

            // With a base setting ending in a slash and version 1.2, this yields
            // base/Game-1.2.zip; without that trailing slash the parts run together.
            var file = ConfigurationManager.AppSettings["DownloadUrl"] + "Game-" + versionList[Versions.SelectedIndex] + ".zip";

            // Any progress window left from an earlier attempt is closed so only one stays open.
            if (progressWindow != null)
            {
                progressWindow.Close();
            }

            progressWindow = new ProgressWindow();
            progressWindow.Owner = this;
            progressWindow.Show();
            progressWindow.ProgressText.Content = $"待機中...";

            await Install(file, PathTextBox.Text);
        }

        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            RefreshVersions();
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // browse folder

            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = PathTextBox.Text;
            // The WinForms dialog is modal, and the path box changes only when OK is chosen.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                PathTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            var about = "ゲームインストールプログラム\n\n" +
                "ゲームをダウンロードするためのプログラムです。初回のインストールのみならずアップデートにも使えます。\n" +
                "\n" +
                "© 2023 Taro Example";
            MessageBox.Show(this, about, $"ゲームインストールプログラムについて", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
