/*
 * Lets the user pick a folder in a lazily filled drive tree and converts its contents into image
 * folders beside it. Each drive node starts with a null placeholder, which Folder_Expanded swaps
 * for the real subfolders on first expand. Selecting a node stores its path and enables Start.
 * Start_Click then acts on the Format given to the constructor: "RAW" sends up to twelve
 * subfolders to MCAConverter, "RJPG" sends the folder's JPG files to FLIRConverter, and the output
 * folders are left in SavePath.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using LOC.RABBIT;
using System.ComponentModel;

namespace MIVIREX
{
    /// <summary>
    /// ConverterWindow.xaml 的相互作用逻辑
    /// </summary>
    public partial class ConverterWindow : Window
    {
        /// <summary>
        /// The placeholder child is null here; when it is a node's only item, that node's
        /// subfolders have not been read yet.
        /// </summary>
        private object dummyNode = null;
        private String SelectFolderPath;
        private String Format;
        /// <summary>
        /// Output folders of the last conversion: twelve for RAW and three for RJPG, or null before
        /// any run.
        /// </summary>
        public String[] SavePath;
        public ConverterWindow(String Format)
        {
            this.Format = Format;
            InitializeComponent();
        }

        private void Window_Hide(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            String[] drives = System.IO.Directory.GetLogicalDrives();
            foreach (String item in drives)
            {
                TreeViewItem node = new TreeViewItem();
                node.Header = item;
                node.Tag = item;
                node.FontWeight = FontWeights.Normal;
                // Without a child the node would show no expander, so Expanded could never fire
                // for it.
                node.Items.Add(dummyNode);
                node.Expanded += new RoutedEventHandler(Folder_Expanded);
                FolderTree.Items.Add(node);
            }
        }

        private void Folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;
            // Subfolders load only on the first expand; once the placeholder is cleared the node
            // no longer matches, so later expands keep what is already there.
            if (tvi.Items.Count == 1 && tvi.Items[0] == dummyNode)
            {
                tvi.Items.Clear();
                string[] directories;
                try
                {
                    directories = Directory.GetDirectories(tvi.Tag.ToString());
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The placeholder is already gone, so an unreadable folder stays empty and is
                    // not read again.
                    return;
                }
                foreach (string s in directories)
                {
                    DirectoryInfo attr = new DirectoryInfo(s);
                    if ((attr.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        TreeViewItem node = new TreeViewItem();
                        // Shows only the last path part, e.g. "C:\Data\Run1" appears as "Run1",
                        // while Tag keeps the full path.
                        node.Header = s.Substring(s.LastIndexOf("\\") + 1);
                        node.Tag = s;
                        node.FontWeight = FontWeights.Normal;
                        node.Items.Add(dummyNode);
                        node.Expanded += new RoutedEventHandler(Folder_Expanded);
                        tvi.Items.Add(node);
                    }
                }
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = ((TreeView)sender).SelectedItem as TreeViewItem;
            SelectFolderPath = item.Tag.ToString();
            if(!SelectPath.IsReadOnly)
            {
                SelectPath.Text = SelectFolderPath;
            }
            Start.IsEnabled = true;
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden before the work, which runs synchronously here, so the finish
            // message appears only after the converters return.
            Hide();
            DirectoryInfo[] dirs;
            try
            {
                dirs = new DirectoryInfo(SelectFolderPath).GetDirectories(".");
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            if(Format=="RAW")
            {
                // Output goes beside the chosen folder, e.g. selecting "D:\Flight\Raw" gives
                // "D:\Flight\Tiff\".
                String savepath = Directory.GetParent(SelectFolderPath) + "\\Tiff\\";
                if (!Directory.Exists(savepath))
                {
                    Directory.CreateDirectory(savepath);
                }
                SavePath = new String[12];
                SavePath[0] = savepath + "MCA0\\";
                SavePath[1] = savepath + "MCA1\\";
                SavePath[2] = savepath + "MCA2\\";
                SavePath[3] = savepath + "MCA3\\";
                SavePath[4] = savepath + "MCA4\\";
                SavePath[5] = savepath + "MCA5\\";
                SavePath[6] = savepath + "MCA6\\";
                SavePath[7] = savepath + "MCA7\\";
                SavePath[8] = savepath + "MCA8\\";
                SavePath[9] = savepath + "MCA9\\";
                SavePath[10] = savepath + "MCAA\\";
                SavePath[11] = savepath + "MCAB\\";
                // Subfolders pair with MCA0 to MCAB by their index in dirs; with five subfolders
                // only MCA0 to MCA4 are created and filled, and any past the twelfth are ignored.
                for (int i = 0; i < 12 && i < dirs.Length; i++)
                {
                    Directory.CreateDirectory(SavePath[i]);
                    FileInfo[] files = dirs[i].GetFiles("*.RAW");
                    MCAConverter converter = new MCAConverter(files, SavePath[i]);
                    converter.Convert();
                }
            }
            if (Format == "RJPG")
            {
                String savepath = Directory.GetParent(SelectFolderPath) + "\\Convert\\";
                if (!Directory.Exists(savepath))
                {
                    Directory.CreateDirectory(savepath);
                }
                SavePath = new String[3];
                SavePath[0] = savepath + "JPG\\";
                SavePath[1] = savepath + "TIR_Tempature\\";
                SavePath[2] = savepath + "TIR_Gray\\";
                for (int i = 0; i < 3; i++)
                {
                    Directory.CreateDirectory(SavePath[i]);
                }
                // RJPG reads JPG files straight from the selected folder, not from its subfolders;
                // dirs is used only by the RAW branch.
                FileInfo[] files = new DirectoryInfo(SelectFolderPath).GetFiles("*.JPG");
                FLIRConverter converter = new FLIRConverter(files, SavePath);
                converter.Convert();
            }
            // Shown for any Format, even one matching neither branch, in which case nothing was
            // converted.
            MessageBox.Show("Conversion Finished");
            
        }
    }
}
