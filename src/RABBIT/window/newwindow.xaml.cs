/*
 * A WPF wizard window for starting a new session: the user picks a camera maker and model on the
 * first tab, then a source image folder in a lazily filled drive/folder tree on the second tab.
 * OK_Click uses the chosen Camera and SelectFolderPath to create a RABBIT output folder beside the
 * selected folder, build the per-band SavePath list and read ImageList through
 * LOC.Photogrammetry.FileIO. For the FLIR Duo Pro R, OK stays disabled until ReadIO_Click has
 * loaded inner and exterior orientation data from a file. Closing only hides the window, so the
 * instance and its public fields stay readable after it disappears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace MIVIREX {
    /// <summary>
    /// NewWindow.xaml の相互作用ロジック
    /// </summary>
    
    public partial class NewWindow : Window {

        /// <summary>
        /// Set by the model radio-button handlers and read by Next_Click, SelectedItemChanged and
        /// OK_Click to choose the tab flow, the OK rule and the SavePath layout.
        /// </summary>
        public LOC.MultiSpectralCamera Camera;
        /// <summary>
        /// Filled by ReadMultiSpectralList in OK_Click for the selected folder and camera, and set
        /// back to null when that read throws an IO or access error.
        /// </summary>
        public List<LOC.RABBIT.Camera.ImageInfo> ImageList;
        /// <summary>
        /// Filled together with EOList by ReadAusEOIO in ReadIO_Click and bound to the IOData grid.
        /// </summary>
        public List<LOC.Photogrammetry.InOrietation> IOList;        //Inner orietation list 
        public List<LOC.Photogrammetry.ExOrietation> EOList;         //Exteriororietation
        /// <summary>
        /// Full path of the folder last selected in the tree, taken from the TreeViewItem Tag. It
        /// stays null until a selection is made, which keeps OK_Click from doing anything.
        /// </summary>
        public string SelectFolderPath;
        /// <summary>
        /// Built in OK_Click with one output folder per band plus, for most cameras, a trailing
        /// "Multi Tiff" folder, so the band count is Length - 1 (MCA_4 gives 5 entries). Only
        /// SaveFolder itself is created here, not these subfolders.
        /// </summary>
        public string[] SavePath;
        /// <summary>
        /// Parent of SelectFolderPath followed by "\\RABBIT\\", with a trailing separator so that
        /// folder names in SavePath can be appended directly.
        /// </summary>
        public string SaveFolder;
        public int MatchingPoints;

        /// <summary>
        /// Placeholder child added to every unexpanded tree node so WPF shows an expand arrow.
        /// Folder_Expanded treats "exactly one child equal to this object" as meaning the node is
        /// not yet filled.
        /// </summary>
        object dummyNode = null;

        public NewWindow() {
            InitializeComponent();
        }
        /// <summary>
        /// Cancelling the close and hiding instead keeps the window and its fields alive, so it can
        /// be shown again with its state.
        /// </summary>
        private void Window_Hide(object sender, System.ComponentModel.CancelEventArgs e) {
            e.Cancel = true;
            this.Hide();
        }

        //フォルダツリーでドライブを表示
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            

            // One root node per logical drive. The path is kept in Tag because the Header is only
            // the display text.
            foreach (string drive in Directory.GetLogicalDrives()) {
                var item = new TreeViewItem {
                    Header = drive,
                    Tag = drive,
                    FontWeight = FontWeights.Normal
                };
                // Defers the directory listing until the node is expanded, so drives are not
                // scanned when the window loads.
                item.Items.Add(dummyNode);
                item.Expanded += Folder_Expanded;
                FolderTree.Items.Add(item);
            }
        }

        //フォルダツリーにフォルダを表示する
        private void Folder_Expanded(object sender, RoutedEventArgs e) {

            var item = sender as TreeViewItem;
            // Expanded is a bubbling routed event, so expanding a child also calls this handler on
            // every ancestor. Those ancestors no longer hold only the placeholder, so this check
            // turns those calls into no-ops and each node is filled just once.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode) {
                // The placeholder is removed before listing. If the listing then fails, the node
                // stays expanded with no children and no later expansion retries it.
                item.Items.Clear();
                string[] directories;
                try {
                    directories = Directory.GetDirectories(item.Tag.ToString());
                } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                    return;
                }
                foreach (string directory in directories) {
                    DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                    // Hidden directories are skipped and never appear in the tree.
                    if((directoryInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden) {
                        continue;
                    }else {
                        // The header is the text after the last backslash, e.g.
                        // "D:\\Flight\\Images" shows as "Images". Tag keeps the full path for the
                        // next expansion and for selection.
                        var subitem = new TreeViewItem {
                            Header = directory.Substring(directory.LastIndexOf("\\") + 1),
                            Tag = directory,
                            FontWeight = FontWeights.Normal
                        };
                        // Each new subfolder gets its own placeholder and handler so it can be
                        // expanded lazily in the same way.
                        subitem.Items.Add(dummyNode);
                        subitem.Expanded += Folder_Expanded;
                        item.Items.Add(subitem);
                    }
                }
            }
        }

        //フォルダが選択された時、そのフォルダのパスを変数に格納する
        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {

            TreeViewItem selectItem = ((TreeView)sender).SelectedItem as TreeViewItem;
            SelectFolderPath = selectItem.Tag.ToString();

            // The path box and the OK button change only while SelectPath is editable.
            if(SelectPath.IsReadOnly == false) {
                SelectPath.Text = SelectFolderPath;
                
                // The FLIR case leaves OK alone on purpose here. For that camera ReadIO_Click
                // enables OK once orientation data has loaded.
                if(Camera == LOC.MultiSpectralCamera.FLIR_DUO_PRO_R) {
                }else {
                    if (SelectPath.Text != "") {
                        Ok_Button.IsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Moves from the camera tab to the folder tab and disables the camera tab so the camera
        /// cannot change mid-flow. The orientation-file controls are turned on only when the camera
        /// is the FLIR Duo Pro R.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e) {
            if(Tabcontrol.SelectedItem == CameraItem) {
                Tabcontrol.SelectedItem = BrowserItem;
                BrowserItem.IsEnabled = true;
                CameraItem.IsEnabled = false;
                Back1.IsEnabled = true;
                if(Camera == LOC.MultiSpectralCamera.FLIR_DUO_PRO_R) {
                    IOData.IsEnabled = true;
                    ReadIO.IsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Returns to the camera tab and turns the orientation-file controls off again. Next_Click
        /// turns them back on if FLIR is still the chosen camera.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e) {
            if(Tabcontrol.SelectedItem == BrowserItem) {
                Tabcontrol.SelectedItem = CameraItem;
                CameraItem.IsEnabled = true;
                IOData.IsEnabled = false;
                ReadIO.IsEnabled = false;
            }
        }
        /// <summary>
        /// Each model handler follows the same pattern: show the camera picture, store the enum in
        /// Camera, write the expected folder layout under Images into Info1, and enable Next.
        /// </summary>
        private void MCA4_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/MCA_12.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.MCA_4;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../MCA1\n" + "....../MCA2\n" + "....../MCA3\n" + "....../MCA4\n";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void MCA6_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/MCA_12.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.MCA_6;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../MCA1\n" + "....../MCA2\n" + "....../\n" + "....../\n" + "....../MCA6";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void MCA12_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/MCA_12.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.MCA_12;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../MCA1\n" + "....../MCA2\n" + "....../\n" + "....../\n" + "....../MCAB";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void RedEdgeMX_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/Rededge.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.RedEdge;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../Mica1\n" + "....../Mica2\n" + "....../Mica3\n" + "....../Mica4\n" + "....../Mica5\n";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void RedEdgeAltum_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/Altum.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.ALTUM;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../Mica1\n" + "....../Mica2\n" + "....../Mica3\n" + "....../Mica4\n" + "....../Mica5\n";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void Sequoia_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/Sequoia.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.SEQUOIA;
            Info1.Text = "";
            Info1.Text = ".../Images\n" + "....../GRE\n" + "....../RED\n" + "....../REG\n" + "....../NIR\n";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }

        /// <summary>
        /// Unlike most model handlers, this one and S2_Checked do not write a folder layout into
        /// Info1.
        /// </summary>
        private void WV_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/MAIA.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.WV;
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
        private void S2_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/MAIA.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.S2;
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }

        /// <summary>
        /// For the FLIR the expected layout is a single Images folder, and its orientation data
        /// comes later through ReadIO_Click.
        /// </summary>
        private void DuoProR_Checked(object sender, RoutedEventArgs e) {
            Camera_Image.Source = new BitmapImage(new Uri("/RABBIT;component/Icon/FLIR_DUO_PRO_R.png", UriKind.Relative));
            Camera = LOC.MultiSpectralCamera.FLIR_DUO_PRO_R;
            Info1.Text = "";
            Info1.Text = ".../Images";
            Info1.FontWeight = this.FontWeight;
            Info1.LineHeight = 25;
            Camera_Next.IsEnabled = true;
        }
       
        /// <summary>
        /// Each maker handler disables Next until a model is picked, then replaces the model
        /// panel's buttons with that maker's models. Because they share one parent panel, WPF lets
        /// only one of these radio buttons be checked at a time.
        /// </summary>
        private void Tetracam_Checked(object sender, RoutedEventArgs e) {
            Camera_Next.IsEnabled = false;
            // Clearing the panel discards the previous maker's buttons, but Camera keeps the last
            // model's value until a new model is checked.
            ModelPannel.Children.Clear();
            var MCA4 = new RadioButton {
                Name = "MCA_4",
                Content = "MCA-4",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            // The handlers are attached after construction, so they run only when the user checks
            // a button.
            MCA4.Checked += new RoutedEventHandler(MCA4_Checked);
            MCA4.FontWeight = this.FontWeight;
            var MCA6 = new RadioButton {
                Name = "MCA_6",
                Content = "MCA-6",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14
            };
            MCA6.Checked += new RoutedEventHandler(MCA6_Checked);
            MCA6.FontWeight = this.FontWeight;
            var MCA12 = new RadioButton {
                Name = "MCA_12",
                Content = "MCA-12",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14
            };
            MCA12.Checked += new RoutedEventHandler(MCA12_Checked);
            MCA12.FontWeight = this.FontWeight;

            ModelPannel.Children.Add(MCA4);
            ModelPannel.Children.Add(MCA6);
            ModelPannel.Children.Add(MCA12);
        }

        /// <summary>
        /// Same pattern as Tetracam_Checked, with the two MicaSense models.
        /// </summary>
        private void Micasense_Checked(object sender, RoutedEventArgs e) {
            Camera_Next.IsEnabled = false;
            ModelPannel.Children.Clear();
            var RedEdgeMX = new RadioButton {
                Content = "RedEdge-MX",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            RedEdgeMX.Checked += new RoutedEventHandler(RedEdgeMX_Checked);
            RedEdgeMX.FontWeight = this.FontWeight;
            var RedEdgeAltum = new RadioButton {
                Content = "RedEdge-Altum",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14
            };
            RedEdgeAltum.Checked += new RoutedEventHandler(RedEdgeAltum_Checked);
            RedEdgeAltum.FontWeight = this.FontWeight;

            ModelPannel.Children.Add(RedEdgeMX);
            ModelPannel.Children.Add(RedEdgeAltum);
        }

        /// <summary>
        /// Parrot offers a single model, so the panel holds one radio button.
        /// </summary>
        private void Parrot_Checked(object sender, RoutedEventArgs e) {
            Camera_Next.IsEnabled = false;
            ModelPannel.Children.Clear();
            var Sequoia = new RadioButton {
                Content = "Sequoia",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            Sequoia.Checked += new RoutedEventHandler(Sequoia_Checked);
            Sequoia.FontWeight = this.FontWeight;

            ModelPannel.Children.Add(Sequoia);
        }

        /// <summary>
        /// Both MAIA models share one picture and differ only in the Camera value their handlers
        /// set.
        /// </summary>
        private void MAIA_Checked(object sender, RoutedEventArgs e) {
            Camera_Next.IsEnabled = false;
            ModelPannel.Children.Clear();
            var MAIAWV = new RadioButton {
                Content = "MAIA-WV",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            MAIAWV.Checked += new RoutedEventHandler(WV_Checked);
            MAIAWV.FontWeight = this.FontWeight;

            var MAIAS2 = new RadioButton {
                Content = "MAIA-S2",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            MAIAS2.Checked += new RoutedEventHandler(S2_Checked);
            MAIAS2.FontWeight = this.FontWeight;

            ModelPannel.Children.Add(MAIAWV);
            ModelPannel.Children.Add(MAIAS2);
        }

        /// <summary>
        /// A single model; choosing it enables the orientation-file path in Next_Click and
        /// SelectedItemChanged.
        /// </summary>
        private void FLIR_Checked(object sender, RoutedEventArgs e) {
            Camera_Next.IsEnabled = false;
            ModelPannel.Children.Clear();
            var DuoProR = new RadioButton {
                Content = "Duo Pro R",
                Height = 20,
                Margin = new Thickness(5, 10, 0, 0),
                FontSize = 14,
            };
            DuoProR.Checked += new RoutedEventHandler(DuoProR_Checked);
            DuoProR.FontWeight = this.FontWeight;

            ModelPannel.Children.Add(DuoProR);
        }

        /// <summary>
        /// Does nothing until a folder has been selected. On success it hides the window; on a read
        /// error it shows the message and stays open.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) {
            if (SelectFolderPath != null) {
                var loc = new LOC.Photogrammetry.FileIO();

                // The output goes beside the selected folder, not inside it: selecting
                // "D:\\Flight\\Images" gives "D:\\Flight\\RABBIT\\".
                SaveFolder = System.IO.Directory.GetParent(SelectFolderPath) + "\\RABBIT\\";
                if (Directory.Exists(SaveFolder)) {
                } else {
                    Directory.CreateDirectory(SaveFolder);
                }
     
                // Folder names and their order per camera are set here. For example, MCA_12 gives
                // bands MCA0 to MCA9, MCAA and MCAB, then "Multi Tiff", 13 entries in all. A
                // camera with no case here leaves SavePath as it was.
                switch (Camera) {
                    case LOC.MultiSpectralCamera.MCA_4: {
                            SavePath = new string[5];
                            SavePath[0] = SaveFolder + "MCA0\\";
                            SavePath[1] = SaveFolder + "MCA1\\";
                            SavePath[2] = SaveFolder + "MCA2\\";
                            SavePath[3] = SaveFolder + "MCA3\\";
                            SavePath[4] = SaveFolder + "Multi Tiff\\";
                            break;
                        }
                    case LOC.MultiSpectralCamera.MCA_6: {
                            SavePath = new string[7];
                            SavePath[0] = SaveFolder + "MCA0\\";
                            SavePath[1] = SaveFolder + "MCA1\\";
                            SavePath[2] = SaveFolder + "MCA2\\";
                            SavePath[3] = SaveFolder + "MCA3\\";
                            SavePath[4] = SaveFolder + "MCA4\\";
                            SavePath[5] = SaveFolder + "MCA5\\";
                            SavePath[6] = SaveFolder + "Multi Tiff\\";
                            break;
                        }
                    case LOC.MultiSpectralCamera.MCA_12: {
                            SavePath = new string[13];
                            SavePath[0] = SaveFolder + "MCA0\\";
                            SavePath[1] = SaveFolder + "MCA1\\";
                            SavePath[2] = SaveFolder + "MCA2\\";
                            SavePath[3] = SaveFolder + "MCA3\\";
                            SavePath[4] = SaveFolder + "MCA4\\";
                            SavePath[5] = SaveFolder + "MCA5\\";
                            SavePath[6] = SaveFolder + "MCA6\\";
                            SavePath[7] = SaveFolder + "MCA7\\";
                            SavePath[8] = SaveFolder + "MCA8\\";
                            SavePath[9] = SaveFolder + "MCA9\\";
                            SavePath[10] = SaveFolder + "MCAA\\";
                            SavePath[11] = SaveFolder + "MCAB\\";
                            SavePath[12] = SaveFolder + "Multi Tiff\\";

                            break;
                        }
                    case LOC.MultiSpectralCamera.RedEdge: {
                            SavePath = new string[6];
                            SavePath[0] = SaveFolder + "Mica1\\";
                            SavePath[1] = SaveFolder + "Mica2\\";
                            SavePath[2] = SaveFolder + "Mica3\\";
                            SavePath[3] = SaveFolder + "Mica4\\";
                            SavePath[4] = SaveFolder + "Mica5\\";
                            SavePath[5] = SaveFolder + "Multi Tiff\\";

                            break;
                        }


                    case LOC.MultiSpectralCamera.ALTUM: {
                            SavePath = new string[6];
                            SavePath[0] = SaveFolder + "Mica1\\";
                            SavePath[1] = SaveFolder + "Mica2\\";
                            SavePath[2] = SaveFolder + "Mica3\\";
                            SavePath[3] = SaveFolder + "Mica4\\";
                            SavePath[4] = SaveFolder + "Mica5\\";
                            SavePath[5] = SaveFolder + "Multi Tiff\\";

                            break;
                        }
                    case LOC.MultiSpectralCamera.SEQUOIA: {
                            SavePath = new string[5];
                            SavePath[0] = SaveFolder + "GRE\\";
                            SavePath[1] = SaveFolder + "NIR\\";
                            SavePath[2] = SaveFolder + "RED\\";
                            SavePath[3] = SaveFolder + "REG\\";
                            SavePath[4] = SaveFolder + "Multi Tiff\\";

                            break;
                        }

                    // The FLIR layout has three stage folders and no "Multi Tiff" entry.
                    case LOC.MultiSpectralCamera.FLIR_DUO_PRO_R: {
                            SavePath = new string[3];
                            SavePath[0] = SaveFolder + "Original\\";
                            SavePath[1] = SaveFolder + "LOC\\";
                            SavePath[2] = SaveFolder + "Aligned\\";

                            break;
                        }
                }
               
                try {
                    // The image list is read only after SavePath is set. The catch handles only IO
                    // and access errors, so any other exception from the reader propagates out of
                    // this handler.
                    loc.ReadMultiSpectralList(SelectFolderPath, Camera, out ImageList);
                } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                    ImageList = null;
                    MessageBox.Show(ex.Message);
                    return;
                }

                this.Hide();
             }
        }

        /// <summary>
        /// Loads orientation data for the FLIR flow. Cancelling the dialog returns with the grid
        /// and OK button unchanged.
        /// </summary>
        private void ReadIO_Click(object sender, RoutedEventArgs e) {

            var loc = new LOC.Photogrammetry.FileIO();

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            // The dialog starts in the parent of the selected folder, e.g. "D:\\Flight\\Images"
            // opens at "D:\\Flight".
            dialog.InitialDirectory = Path.GetDirectoryName(SelectFolderPath);
           
            if(dialog.ShowDialog() == true) {
                try {
                    // Any exception from the reader is reported as a format error, and the grid is
                    // left as it was.
                    loc.ReadAusEOIO(dialog.FileName, out IOList, out EOList);
                } catch {
                    MessageBox.Show("Invalid AusEOIO Format");
                    return;
                }
            }else {
                return;
            }
            // The grid is read-only, and sorting, resizing and reordering are turned off, so the
            // grid shows the loaded list only.
            IOData.ItemsSource = IOList;
            IOData.IsReadOnly = true;
            IOData.CanUserSortColumns = IOData.CanUserResizeColumns = IOData.CanUserReorderColumns = IOData.CanUserResizeRows  = false;

            // Columns are removed from the highest index to the lowest, so each index still refers
            // to the original column order. Removing index 0 first would shift every later column
            // left by one. This needs at least 23 columns in the grid at this point.
            IOData.Columns.RemoveAt(22);
            IOData.Columns.RemoveAt(21);
            IOData.Columns.RemoveAt(8);
            IOData.Columns.RemoveAt(6);
            IOData.Columns.RemoveAt(5);
            IOData.Columns.RemoveAt(0);

            // OK is enabled only when the reader produced a list.
            if(IOList != null) {
                Ok_Button.IsEnabled = true;
            }
        }

        //URLをタップした時にWebpageを開かれるように
        private void Hyperlink_Click(object sender, RoutedEventArgs e) {
            // Starts a process with the link's absolute URI as the file name.
            Hyperlink link = sender as Hyperlink;
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(link.NavigateUri.AbsoluteUri));
        }
    }
}
