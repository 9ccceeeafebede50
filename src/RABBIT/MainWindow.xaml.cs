/*
 * Drives a multispectral image registration run from a WPF main window. A project dialog supplies
 * the camera type, image list and output paths, the list box shows one band per image set, and a
 * settings dialog supplies thresholds and the GPU choice. The run button copies the settings into
 * the shared InputInfo, creates output folders and starts a BackgroundWorker. Its DoWork handler
 * calls RABBIT.BBR once per image set and writes a report file and a coefficient file next to the
 * save folder. The progress and completion handlers update the status text and bar.
 * NewProject_Click enables the edit, settings and run controls only once a project has an image
 * list, because all of them read the state it sets up.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.IO;
using LOC;
using LOC.RABBIT;
using System.ComponentModel;
using Alea;
namespace MIVIREX
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Settings dialog for the current project. NewProject_Click creates it alongside each new
        /// NewWindow, and RABBITButton_Click reads its check boxes and threshold text boxes. It
        /// also supplies the RABBIT instance when images are not processed independently.
        /// </summary>
        Setting Settings;
        /// <summary>
        /// Project dialog whose Camera, ImageList, SavePath, SaveFolder, SelectFolderPath and
        /// IOList drive everything else. It is reset to null when the dialog yields no image list,
        /// and that null is what makes the next click create a fresh dialog.
        /// </summary>
        NewWindow NewProject;
        /// <summary>
        /// Registration engine used by the worker thread. RABBITButton_Click assigns it before each
        /// run, and Finish disposes it after the run, whether the run succeeded or failed.
        /// </summary>
        RABBIT RABBIT;
        /// <summary>
        /// Run parameters shared by this window, the settings dialog and the RABBIT constructor. It
        /// is built in NewProject_Click and then completed in RABBITButton_Click from the settings
        /// controls.
        /// </summary>
        InputInfo InputInfo;
        About AboutInfo = new About();
        /// <summary>
        /// Starts as an idle worker so that Window_Closing can test IsBusy before any run has
        /// happened. RABBITButton_Click replaces it with a fresh worker for each run.
        /// </summary>
        BackgroundWorker BGW = new BackgroundWorker();
        /// <summary>
        /// Set to false when the GPU probe in NewProject_Click throws, and set to true when the
        /// settings GPU box is checked at run time. Its value is copied onto RABBIT before the
        /// worker starts.
        /// </summary>
        public bool IsGPU;
        /// <summary>
        /// Entry in the list box. Index is the image set's position in NewProject.ImageList, and
        /// BandInfo is the single band chosen to represent that set for the current camera.
        /// </summary>
        public class ListboxItem
        {
            public int Index;
            public Camera.ImageInfo.BandInfo BandInfo;
        }
        public MainWindow()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Create new Progress or Edit now Project parameters
        /// and show images from them.
        /// </summary>
        private void NewProject_Click(object sender, RoutedEventArgs e)
        {
            // On the first use there is no project yet, so the dialog is created and shown
            // modally. The settings dialog is created only after the project dialog returns.
            if (NewProject == null)
            {
                NewProject = new NewWindow();
                NewProject.ShowDialog();
                
                Settings = new Setting();
            }
            else if (NewProject != null)
            {
                // When a project already exists, Yes discards both dialogs and starts over. No
                // reopens the existing project dialog, so its values can be edited in place.
                if (MessageBox.Show("Create New Project?", "Project Already Exists", MessageBoxButton.YesNo,MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    NewProject = new NewWindow();
                    Settings = new Setting();
                    NewProject.ShowDialog();
                }
                else
                {
                    NewProject.ShowDialog();    
                }
            }
            // The list box is emptied before repopulating, so a cancelled dialog leaves it empty
            // instead of showing the previous project's images.
            Listbox.Items.Clear();
            // A null image list means the dialog produced no images. NewProject is dropped so that
            // the next click takes the first-use path, and the edit and run commands are disabled
            // because both dereference the project.
            if (NewProject.ImageList == null)
            {
                NewProject = null;
                EditProjectItem.IsEnabled = RABBITButton.IsEnabled = false;
            }

            else
            {
                // Add data into Listbox as ListboxItem (Cusom class).
                int q;
                // Each camera value shows a fixed band index from every image set: Bands[9],
                // Bands[4], Bands[4], Bands[3] and Bands[0] in case order. q counts up from 0, so
                // the item for the third image set gets Index 2. A camera value not listed here
                // adds no items.
                switch (NewProject.Camera)
                {
                    case MultiSpectralCamera.MCA:
                        q = 0;
                        foreach (Camera.ImageInfo c in NewProject.ImageList)
                        {
                            var item = new ListboxItem()
                            {
                                Index = q,
                                BandInfo = c.Bands[9],
                            };
                            Listbox.Items.Add(item);
                            ++q;
                        }
                        break;
                    case MultiSpectralCamera.RedEdge:
                        q = 0;
                        foreach (Camera.ImageInfo c in NewProject.ImageList)
                        {
                            var item = new ListboxItem()
                            {
                                Index = q,
                                BandInfo = c.Bands[4],
                            };
                            Listbox.Items.Add(item);
                            ++q;
                        }
                        break;
                    case MultiSpectralCamera.Sentera:
                        q = 0;
                        foreach (Camera.ImageInfo c in NewProject.ImageList)
                        {
                            var item = new ListboxItem()
                            {
                                Index = q,
                                BandInfo = c.Bands[4],
                            };
                            Listbox.Items.Add(item);
                            ++q;
                        }
                        break;
                    case MultiSpectralCamera.Sequoia:
                        q = 0;
                        foreach (Camera.ImageInfo c in NewProject.ImageList)
                        {
                            var item = new ListboxItem()
                            {
                                Index = q,
                                BandInfo = c.Bands[3],
                            };
                            Listbox.Items.Add(item);
                            ++q;
                        }
                        break;


                    case MultiSpectralCamera.FLIR:
                        q = 0;
                        foreach (Camera.ImageInfo c in NewProject.ImageList)
                        {
                            var item = new ListboxItem()
                            {
                                Index = q,
                                BandInfo = c.Bands[0],
                            };
                            Listbox.Items.Add(item);
                            ++q;
                        }
                        break;
                }
                // These controls are enabled only once a project has images, because their
                // handlers use NewProject, Settings and InputInfo.
                EditMenu.IsEnabled = true;
                ViewItem.IsEnabled = true;
                EditProjectItem.IsEnabled = true;
                SaveMenu.IsEnabled = true;                
                CameraIcon.IsEnabled = true;
                SettingIcon.IsEnabled = true;
                FootPrintIcon.IsEnabled = true;
                RABBITButton.IsEnabled = true;
                // The window title gets the selected folder path appended to it. After this,
                // InputInfo is built from the dialog's values and handed to the settings window,
                // so both windows work on the same object.
                RABBITMainWindow.Title = RABBITMainWindow.Title + ": " + NewProject.SelectFolderPath;
                // Parameter Handover for RABBIT Class
                InputInfo = new InputInfo()
                {
                    Camera = NewProject.Camera,
                    ImageList = NewProject.ImageList,
                    SavePath = NewProject.SavePath,
                    SaveFolder = NewProject.SaveFolder,
                };
                // Parameter Handover for Setting Windows
                Settings.InputInfo = InputInfo;
                
                // Pass default parameters to Setting Windows
                if (NewProject.Camera <= MultiSpectralCamera.MCA)
                {
                    // This sets the default feature-point threshold that RABBITButton_Click later
                    // parses with Convert.ToInt32. Camera values at or below MCA in the enum order
                    // get 13000, Sequoia and RedEdge get 12000, Sentera gets 32000 and FLIR gets
                    // 3000.
                    Settings.SURFThres.Text = Convert.ToString(13000);
                }
                else if (NewProject.Camera == MultiSpectralCamera.Sequoia || NewProject.Camera == MultiSpectralCamera.RedEdge)
                {
                    Settings.SURFThres.Text = Convert.ToString(12000);
                }
                else if (NewProject.Camera == MultiSpectralCamera.Sentera)
                {
                    Settings.SURFThres.Text = Convert.ToString(32000);
                }
                else if (NewProject.Camera == MultiSpectralCamera.FLIR)
                {
                    Settings.SURFThres.Text = Convert.ToString(3000);
                }
                // This probes for a usable GPU. The box is labelled with the default device and
                // pre-checked, and then an empty parallel loop is launched on it. Any exception
                // along the way jumps to the catch block, which overrides those settings.
                try
                {
                    if (Gpu.Default != null)
                        Settings.GPU.Content = Gpu.Default.Device;
                    Settings.GPU.IsChecked = true;
                    // The empty 0..10 loop does no work. It only forces a kernel launch, so that a
                    // missing or unusable device fails here rather than during registration.
                    Alea.Parallel.GpuExtension.For(Gpu.Default, 0, 10, i => { });
                }
                catch
                {
                    // Without a GPU, the box is disabled and relabelled. Its checked state is left
                    // as it was before the failure point.
                    IsGPU = false;
                    Settings.GPU.IsEnabled = false;
                    Settings.GPU.Content = "No GPU Device Avaliable";
                }
            }
        }
        /// <summary>
        /// This reopens the current project dialog for editing. It relies on NewProject being
        /// non-null, which holds because this item is enabled only after a project has loaded an
        /// image list.
        /// </summary>
        private void EditProjectItem_Click(object sender, RoutedEventArgs e)
        {
            NewProject.ShowDialog();
        }
        /// <summary>
        /// This shows the settings dialog that NewProject_Click created for the current project.
        /// </summary>
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            Settings.ShowDialog();
        }
        /// <summary>
        /// After the button has been clicked, the relevant parameters are passed to the 
        /// RABBIT class and the process is executed.
        /// </summary>
        private void RABBITButton_Click(object sender, RoutedEventArgs e)
        {
            // Pass the Setting form's parameter to mainwindow.
            InputInfo.IsIndependent = Settings.Independent.IsChecked == true;
            // Settings are read from the dialog's controls at click time, so any edits made after
            // the project was loaded are picked up here.
            InputInfo.IsMultipage = Settings.MultiPage.IsChecked == true;
            // Non-numeric threshold text makes Convert throw here on the UI thread, before any
            // folder is created or the worker starts.
            InputInfo.FeaturePoints = Convert.ToInt32(Settings.SURFThres.Text);
            InputInfo.MatchingThres = Convert.ToSingle(Settings.SURFMatchingThres.Text);
            // Only a checked box changes IsGPU here. An unchecked box leaves IsGPU at the value it
            // already holds.
            if (Settings.GPU.IsChecked == true)
            {
                IsGPU = true;
            }

            // Without multipage output, one folder is created for each SavePath entry except the
            // last. The FLIR camera is the exception and creates all of them. For example, with
            // five paths, folders 0 to 3 are created, or 0 to 4 for FLIR.
            // Directory.CreateDirectory does nothing for folders that already exist.
            if (InputInfo.IsMultipage == false)
            {
                if (InputInfo.Camera == MultiSpectralCamera.FLIR)
                {
                    for(int i = 0; i < InputInfo.SavePath.Length; i++)
                    {
                        Directory.CreateDirectory(InputInfo.SavePath[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < InputInfo.SavePath.Length -1; i++)
                    {
                        Directory.CreateDirectory(InputInfo.SavePath[i]);
                    }
                }             
            }
            else
            {
                // With multipage output, only the last SavePath entry is created, and SaveFolder
                // is redirected to it. BBR later places both text reports in that folder's parent.
                Directory.CreateDirectory(InputInfo.SavePath[InputInfo.SavePath.Length - 1]);
                InputInfo.SaveFolder = InputInfo.SavePath[InputInfo.SavePath.Length-1];
            }

            // When images are not processed independently, the RABBIT instance held by the
            // settings dialog is reused. When they are, a fresh instance is built from InputInfo.
            if (InputInfo.IsIndependent == false)
            {
                RABBIT = Settings.RABBIT;
            }
            else
            {
                RABBIT = new RABBIT(InputInfo);
            }
            RABBIT.IsGPU = IsGPU;
            // For FLIR, the project supplies two interior-orientation entries. Entry 0 goes to
            // RGB_IO and entry 1 goes to IO, and BBR prints both in the report header.
            if (InputInfo.Camera == MultiSpectralCamera.FLIR)
            {
                RABBIT.RGB_IO = NewProject.IOList[0];
                RABBIT.IO = NewProject.IOList[1];
            }
            // The run button is disabled before the worker starts, so a second run cannot begin
            // while this one reads the shared fields.
            RABBITButton.IsEnabled = false;
            // A new worker is created for every run, so the three handlers are attached exactly
            // once to it instead of piling up on a reused worker.
            BGW = new BackgroundWorker()
            {
                WorkerSupportsCancellation = true,
                WorkerReportsProgress = true,
            };
            BGW.DoWork += new DoWorkEventHandler(BBR);
            BGW.ProgressChanged += new ProgressChangedEventHandler(Processing);
            BGW.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Finish);
            // RunWorkerAsync is called from the UI thread, so the ProgressChanged and
            // RunWorkerCompleted handlers also run on the UI thread.
            BGW.RunWorkerAsync();
        }
        void BBR(System.Object sender, DoWorkEventArgs e)
        {
            // c is a float, so the progress division below is not integer division. It starts at 1
            // because progress is reported after each image set has been processed.
            float c = 1;
            BackgroundWorker worker = sender as BackgroundWorker;
            // The first report of 0 percent resets the status bar and text before the first image
            // set takes its time.
            worker.ReportProgress(0);
            
            // Both output files are placed in the parent of SaveFolder, and FileMode.Create
            // overwrites files left by an earlier run. For example, a SaveFolder of D:\proj\out
            // puts the files in D:\proj.
            string txtPath2 = Directory.GetParent(NewProject.SaveFolder) + "\\RABBIT_Report.txt";
            FileStream Report = new FileStream(txtPath2, FileMode.Create);
            StreamWriter swReport = new StreamWriter(Report, System.Text.Encoding.Default);
            string txtPath1 = Directory.GetParent(NewProject.SaveFolder) + "\\RABBIT_Coefs.txt";
            FileStream Coefs = new FileStream(txtPath1, FileMode.Create);
            StreamWriter swCoefs = new StreamWriter(Coefs, System.Text.Encoding.Default);

            // Camera Parameter
            swReport.WriteLine("Camera Parameter");
            // FLIR lists focal length and pixel size for both IO entries. Every other camera lists
            // only IO's focal length.
            if (InputInfo.Camera == MultiSpectralCamera.FLIR)
            {
                swReport.WriteLine("RGB Focal Length:" + RABBIT.RGB_IO.FocalLength + " mm");
                swReport.WriteLine("RGB PixelSize:" + RABBIT.RGB_IO.PixelSize + " mm");
                swReport.WriteLine("TIR Focal Length:" + RABBIT.IO.FocalLength + " mm");
                swReport.WriteLine("TIR PixelSize:" + RABBIT.IO.PixelSize + " mm");
                swReport.WriteLine("Warning: Lens distortion has been corrected, but it is suggested to do the focal length calibration");
            }
            else
            {
                swReport.WriteLine("Focal Length:" + RABBIT.IO.FocalLength);
                swReport.WriteLine("Warning: Remenber to do the self-calibration");
            }

            swReport.WriteLine("----------");
            swReport.WriteLine("Feature Points:" + InputInfo.FeaturePoints);
            swReport.WriteLine("----------");

            // The coefficient file has an image column followed by 13 coefficient columns,
            // matching the Coefs[0] to Coefs[12] values written for each band below.
            swCoefs.WriteLine("Image     A1      A2      A3      B1      B2      B3      C1      C2      K1      K2      K3      P1      P2");
            // Each camera writes its own column header to the report. FLIR has no case here, so
            // its report rows follow the feature-point line without a header.
            switch (InputInfo.Camera)
            {
                case MultiSpectralCamera.MCA:
                    swReport.WriteLine("ImageName    MCA1    MCA2    MCA3    MCA4    MCA5    MCA6    MCA7    MCA8    MCA9    MCA0    MCAA    MCAB");
                    break;
                case MultiSpectralCamera.RedEdge:
                    swReport.WriteLine("ImageName    Mica_1    Mica_2    Mica_3    Mica_4    Mica_5");
                    break;
                case MultiSpectralCamera.Sentera:
                    swReport.WriteLine("ImageName    Mica_1    Mica_2    Mica_3    Mica_4    Mica_5");
                    break;
                case MultiSpectralCamera.Sequoia:
                    swReport.WriteLine("ImageName    Green    Red    NIR    RedEdge");
                    break;
            }

            // Each image set is registered by RABBIT.BBR, which fills RABBIT.Report. That report
            // is read right after the call, before the next image set overwrites it, so the lines
            // below must stay after BBR.
            foreach (Camera.ImageInfo imageInfo in InputInfo.ImageList)
            {
                RABBIT.BBR(imageInfo, InputInfo.IsIndependent);
                // As an example with four image sets, the progress values are 1/4·100 = 25, 50, 75
                // and finally 100. c increments after the division.
                worker.ReportProgress((int)(c++ / InputInfo.ImageList.Count * 100));
                switch (InputInfo.Camera)
                {
                    case MultiSpectralCamera.MCA:
                        // The row is named after Bands[9] and holds RMSE/Matches pairs from Report
                        // entries 10, 7, 6, 5, 4, 8, 9 and 3, then the literal "Master", then
                        // entries 0, 1 and 2. That gives twelve fields under the twelve MCA
                        // columns.
                        swReport.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[9].ReName) + "  " + RABBIT.Report[10].RMSE + "/" + RABBIT.Report[10].Matches + "  " + RABBIT.Report[7].RMSE + "/" + RABBIT.Report[7].Matches + "  "+ RABBIT.Report[6].RMSE + "/" + RABBIT.Report[6].Matches+ "  "+ RABBIT.Report[5].RMSE + "/" + RABBIT.Report[5].Matches+ "  "
                        + RABBIT.Report[4].RMSE + "/" + RABBIT.Report[4].Matches +"  "+ RABBIT.Report[8].RMSE + "/" + RABBIT.Report[8].Matches + "  "+ RABBIT.Report[9].RMSE + "/" + RABBIT.Report[9].Matches + "  "+ RABBIT.Report[3].RMSE + "/" + RABBIT.Report[3].Matches + "  " + "Master" + "  " + RABBIT.Report[0].RMSE + "/" + RABBIT.Report[0].Matches + "  "
                        + RABBIT.Report[1].RMSE + "/" + RABBIT.Report[1].Matches + "  " + RABBIT.Report[2].RMSE + "/" + RABBIT.Report[2].Matches);
                        // This writes the image name, then one 13-coefficient line for each of
                        // eleven Report entries, labelled in the same order as the report row,
                        // then a dashed separator. There is no line for the Master position.
                        swCoefs.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[9].ReName));
                        swCoefs.WriteLine("MCA1:     " + RABBIT.Report[10].Coefs[0] + "  " + RABBIT.Report[10].Coefs[1] + "  " + RABBIT.Report[10].Coefs[2] + "  " + RABBIT.Report[10].Coefs[3] + "  " + RABBIT.Report[10].Coefs[4] + "  " + RABBIT.Report[10].Coefs[5] + "  "
                        + RABBIT.Report[10].Coefs[6] + "  " + RABBIT.Report[10].Coefs[7] + "  " + RABBIT.Report[10].Coefs[8] + "  " + RABBIT.Report[10].Coefs[9] + "  " + RABBIT.Report[10].Coefs[10] + "  " + RABBIT.Report[10].Coefs[11] + "  " + RABBIT.Report[10].Coefs[12]);
                        swCoefs.WriteLine("MCA2:     " + RABBIT.Report[7].Coefs[0] + "  " + RABBIT.Report[7].Coefs[1] + "  " + RABBIT.Report[7].Coefs[2] + "  " + RABBIT.Report[7].Coefs[3] + "  " + RABBIT.Report[7].Coefs[4] + "  " + RABBIT.Report[7].Coefs[5] + "  "
                        + RABBIT.Report[7].Coefs[6] + "  " + RABBIT.Report[7].Coefs[7] + "  " + RABBIT.Report[7].Coefs[8] + "  " + RABBIT.Report[7].Coefs[9] + "  " + RABBIT.Report[7].Coefs[10] + "  " + RABBIT.Report[7].Coefs[11] + "  " + RABBIT.Report[7].Coefs[12]);
                        swCoefs.WriteLine("MCA3:     " + RABBIT.Report[6].Coefs[0] + "  " + RABBIT.Report[6].Coefs[1] + "  " + RABBIT.Report[6].Coefs[2] + "  " + RABBIT.Report[6].Coefs[3] + "  " + RABBIT.Report[6].Coefs[4] + "  " + RABBIT.Report[6].Coefs[5] + "  "
                        + RABBIT.Report[6].Coefs[6] + "  " + RABBIT.Report[6].Coefs[7] + "  " + RABBIT.Report[6].Coefs[8] + "  " + RABBIT.Report[6].Coefs[9] + "  " + RABBIT.Report[6].Coefs[10] + "  " + RABBIT.Report[6].Coefs[11] + "  " + RABBIT.Report[6].Coefs[12]);
                        swCoefs.WriteLine("MCA4:     " + RABBIT.Report[5].Coefs[0] + "  " + RABBIT.Report[5].Coefs[1] + "  " + RABBIT.Report[5].Coefs[2] + "  " + RABBIT.Report[5].Coefs[3] + "  " + RABBIT.Report[5].Coefs[4] + "  " + RABBIT.Report[5].Coefs[5] + "  "
                        + RABBIT.Report[5].Coefs[6] + "  " + RABBIT.Report[5].Coefs[7] + "  " + RABBIT.Report[5].Coefs[8] + "  " + RABBIT.Report[5].Coefs[9] + "  " + RABBIT.Report[5].Coefs[10] + "  " + RABBIT.Report[5].Coefs[11] + "  " + RABBIT.Report[5].Coefs[12]);
                        swCoefs.WriteLine("MCA5:     " + RABBIT.Report[4].Coefs[0] + "  " + RABBIT.Report[4].Coefs[1] + "  " + RABBIT.Report[4].Coefs[2] + "  " + RABBIT.Report[4].Coefs[3] + "  " + RABBIT.Report[4].Coefs[4] + "  " + RABBIT.Report[4].Coefs[5] + "  "
                        + RABBIT.Report[4].Coefs[6] + "  " + RABBIT.Report[4].Coefs[7] + "  " + RABBIT.Report[4].Coefs[8] + "  " + RABBIT.Report[4].Coefs[9] + "  " + RABBIT.Report[4].Coefs[10] + "  " + RABBIT.Report[4].Coefs[11] + "  " + RABBIT.Report[4].Coefs[12]);
                        swCoefs.WriteLine("MCA6:     " + RABBIT.Report[8].Coefs[0] + "  " + RABBIT.Report[8].Coefs[1] + "  " + RABBIT.Report[8].Coefs[2] + "  " + RABBIT.Report[8].Coefs[3] + "  " + RABBIT.Report[8].Coefs[4] + "  " + RABBIT.Report[8].Coefs[5] + "  "
                        + RABBIT.Report[8].Coefs[6] + "  " + RABBIT.Report[8].Coefs[7] + "  " + RABBIT.Report[8].Coefs[8] + "  " + RABBIT.Report[8].Coefs[9] + "  " + RABBIT.Report[8].Coefs[10] + "  " + RABBIT.Report[8].Coefs[11] + "  " + RABBIT.Report[8].Coefs[12]);
                        swCoefs.WriteLine("MCA7:     " + RABBIT.Report[9].Coefs[0] + "  " + RABBIT.Report[9].Coefs[1] + "  " + RABBIT.Report[9].Coefs[2] + "  " + RABBIT.Report[9].Coefs[3] + "  " + RABBIT.Report[9].Coefs[4] + "  " + RABBIT.Report[9].Coefs[5] + "  "
                        + RABBIT.Report[9].Coefs[6] + "  " + RABBIT.Report[9].Coefs[7] + "  " + RABBIT.Report[9].Coefs[8] + "  " + RABBIT.Report[9].Coefs[9] + "  " + RABBIT.Report[9].Coefs[10] + "  " + RABBIT.Report[9].Coefs[11] + "  " + RABBIT.Report[9].Coefs[12]);
                        swCoefs.WriteLine("MCA8:     " + RABBIT.Report[3].Coefs[0] + "  " + RABBIT.Report[3].Coefs[1] + "  " + RABBIT.Report[3].Coefs[2] + "  " + RABBIT.Report[3].Coefs[3] + "  " + RABBIT.Report[3].Coefs[4] + "  " + RABBIT.Report[3].Coefs[5] + "  "
                        + RABBIT.Report[3].Coefs[6] + "  " + RABBIT.Report[3].Coefs[7] + "  " + RABBIT.Report[3].Coefs[8] + "  " + RABBIT.Report[3].Coefs[9] + "  " + RABBIT.Report[3].Coefs[10] + "  " + RABBIT.Report[3].Coefs[11] + "  " + RABBIT.Report[3].Coefs[12]);
                        swCoefs.WriteLine("MCA0:     " + RABBIT.Report[0].Coefs[0] + "  " + RABBIT.Report[0].Coefs[1] + "  " + RABBIT.Report[0].Coefs[2] + "  " + RABBIT.Report[0].Coefs[3] + "  " + RABBIT.Report[0].Coefs[4] + "  " + RABBIT.Report[0].Coefs[5] + "  "
                        + RABBIT.Report[0].Coefs[6] + "  " + RABBIT.Report[0].Coefs[7] + "  " + RABBIT.Report[0].Coefs[8] + "  " + RABBIT.Report[0].Coefs[9] + "  " + RABBIT.Report[0].Coefs[10] + "  " + RABBIT.Report[0].Coefs[11] + "  " + RABBIT.Report[0].Coefs[12]);
                        swCoefs.WriteLine("MCAA:     " + RABBIT.Report[1].Coefs[0] + "  " + RABBIT.Report[1].Coefs[1] + "  " + RABBIT.Report[1].Coefs[2] + "  " + RABBIT.Report[1].Coefs[3] + "  " + RABBIT.Report[1].Coefs[4] + "  " + RABBIT.Report[1].Coefs[5] + "  "
                        + RABBIT.Report[1].Coefs[6] + "  " + RABBIT.Report[1].Coefs[7] + "  " + RABBIT.Report[1].Coefs[8] + "  " + RABBIT.Report[1].Coefs[9] + "  " + RABBIT.Report[1].Coefs[10] + "  " + RABBIT.Report[1].Coefs[11] + "  " + RABBIT.Report[1].Coefs[12]);
                        swCoefs.WriteLine("MCAB:     " + RABBIT.Report[2].Coefs[0] + "  " + RABBIT.Report[2].Coefs[1] + "  " + RABBIT.Report[2].Coefs[2] + "  " + RABBIT.Report[2].Coefs[3] + "  " + RABBIT.Report[2].Coefs[4] + "  " + RABBIT.Report[2].Coefs[5] + "  "
                        + RABBIT.Report[2].Coefs[6] + "  " + RABBIT.Report[2].Coefs[7] + "  " + RABBIT.Report[2].Coefs[8] + "  " + RABBIT.Report[2].Coefs[9] + "  " + RABBIT.Report[2].Coefs[10] + "  " + RABBIT.Report[2].Coefs[11] + "  " + RABBIT.Report[2].Coefs[12]);
                        swCoefs.WriteLine("--------");
                        break;
                    case MultiSpectralCamera.RedEdge:
                        // The row is named after Bands[0] and holds Report entries 3, 1, 2 and 0,
                        // followed by "Master". The coefficient lines map BLU, GRE, RED and NIR to
                        // entries 3, 1, 2 and 0.
                        swReport.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName)   + "  " + RABBIT.Report[3].RMSE + "/" + RABBIT.Report[3].Matches + "  " + RABBIT.Report[1].RMSE + "/" + RABBIT.Report[1].Matches + "  " + RABBIT.Report[2].RMSE + "/" 
                        + RABBIT.Report[2].Matches+ "  " + RABBIT.Report[0].RMSE + "/" + RABBIT.Report[0].Matches + " Master");
                        swCoefs.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName));
                        swCoefs.WriteLine("BLU:     " + RABBIT.Report[3].Coefs[0] + "  " + RABBIT.Report[3].Coefs[1] + "  " + RABBIT.Report[3].Coefs[2] + "  " + RABBIT.Report[3].Coefs[3] + "  " + RABBIT.Report[3].Coefs[4] + "  " + RABBIT.Report[3].Coefs[5] + "  "
                        + RABBIT.Report[3].Coefs[6] + "  " + RABBIT.Report[3].Coefs[7] + "  " + RABBIT.Report[3].Coefs[8] + "  " + RABBIT.Report[3].Coefs[9] + "  " + RABBIT.Report[3].Coefs[10] + "  " + RABBIT.Report[3].Coefs[11] + "  " + RABBIT.Report[3].Coefs[12]);
                        swCoefs.WriteLine("GRE:     " + RABBIT.Report[1].Coefs[0] + "  " + RABBIT.Report[1].Coefs[1] + "  " + RABBIT.Report[1].Coefs[2] + "  " + RABBIT.Report[1].Coefs[3] + "  " + RABBIT.Report[1].Coefs[4] + "  " + RABBIT.Report[1].Coefs[5] + "  "
                        + RABBIT.Report[1].Coefs[6] + "  " + RABBIT.Report[1].Coefs[7] + "  " + RABBIT.Report[1].Coefs[8] + "  " + RABBIT.Report[1].Coefs[9] + "  " + RABBIT.Report[1].Coefs[10] + "  " + RABBIT.Report[1].Coefs[11] + "  " + RABBIT.Report[1].Coefs[12]);
                        swCoefs.WriteLine("RED:     " + RABBIT.Report[2].Coefs[0] + "  " + RABBIT.Report[2].Coefs[1] + "  " + RABBIT.Report[2].Coefs[2] + "  " + RABBIT.Report[2].Coefs[3] + "  " + RABBIT.Report[2].Coefs[4] + "  " + RABBIT.Report[2].Coefs[5] + "  "
                        + RABBIT.Report[2].Coefs[6] + "  " + RABBIT.Report[2].Coefs[7] + "  " + RABBIT.Report[2].Coefs[8] + "  " + RABBIT.Report[2].Coefs[9] + "  " + RABBIT.Report[2].Coefs[10] + "  " + RABBIT.Report[2].Coefs[11] + "  " + RABBIT.Report[2].Coefs[12]);
                        swCoefs.WriteLine("NIR:     " + RABBIT.Report[0].Coefs[0] + "  " + RABBIT.Report[0].Coefs[1] + "  " + RABBIT.Report[0].Coefs[2] + "  " + RABBIT.Report[0].Coefs[3] + "  " + RABBIT.Report[0].Coefs[4] + "  " + RABBIT.Report[0].Coefs[5] + "  "
                        + RABBIT.Report[0].Coefs[6] + "  " + RABBIT.Report[0].Coefs[7] + "  " + RABBIT.Report[0].Coefs[8] + "  " + RABBIT.Report[0].Coefs[9] + "  " + RABBIT.Report[0].Coefs[10] + "  " + RABBIT.Report[0].Coefs[11] + "  " + RABBIT.Report[0].Coefs[12]);
                        swCoefs.WriteLine("--------");
                        break;
                    case MultiSpectralCamera.Sentera:
                        // The report row uses entries 3, 1, 2 and 0, followed by "Master". The
                        // coefficient lines map BLU to entry 2, GRE to entry 1, RED to entry 3 and
                        // NIR to entry 0, and this block ends without a dashed separator.
                        swReport.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName) + "  " + RABBIT.Report[3].RMSE + "/" + RABBIT.Report[3].Matches + "  " + RABBIT.Report[1].RMSE + "/" + RABBIT.Report[1].Matches + "  " + RABBIT.Report[2].RMSE + "/" + RABBIT.Report[2].Matches + "  " + RABBIT.Report[0].RMSE + "/"
                        + RABBIT.Report[0].Matches+ " Master");
                        swCoefs.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName));
                        swCoefs.WriteLine("BLU:     " + RABBIT.Report[2].Coefs[0] + "  " + RABBIT.Report[2].Coefs[1] + "  " + RABBIT.Report[2].Coefs[2] + "  " + RABBIT.Report[2].Coefs[3] + "  " + RABBIT.Report[2].Coefs[4] + "  " + RABBIT.Report[2].Coefs[5] + "  "
                        + RABBIT.Report[2].Coefs[6] + "  " + RABBIT.Report[2].Coefs[7] + "  " + RABBIT.Report[2].Coefs[8] + "  " + RABBIT.Report[2].Coefs[9] + "  " + RABBIT.Report[2].Coefs[10] + "  " + RABBIT.Report[2].Coefs[11] + "  " + RABBIT.Report[2].Coefs[12]);
                        swCoefs.WriteLine("GRE:     " + RABBIT.Report[1].Coefs[0] + "  " + RABBIT.Report[1].Coefs[1] + "  " + RABBIT.Report[1].Coefs[2] + "  " + RABBIT.Report[1].Coefs[3] + "  " + RABBIT.Report[1].Coefs[4] + "  " + RABBIT.Report[1].Coefs[5] + "  "
                        + RABBIT.Report[1].Coefs[6] + "  " + RABBIT.Report[1].Coefs[7] + "  " + RABBIT.Report[1].Coefs[8] + "  " + RABBIT.Report[1].Coefs[9] + "  " + RABBIT.Report[1].Coefs[10] + "  " + RABBIT.Report[1].Coefs[11] + "  " + RABBIT.Report[1].Coefs[12]);
                        swCoefs.WriteLine("RED:     " + RABBIT.Report[3].Coefs[0] + "  " + RABBIT.Report[3].Coefs[1] + "  " + RABBIT.Report[3].Coefs[2] + "  " + RABBIT.Report[3].Coefs[3] + "  " + RABBIT.Report[3].Coefs[4] + "  " + RABBIT.Report[3].Coefs[5] + "  "
                        + RABBIT.Report[3].Coefs[6] + "  " + RABBIT.Report[3].Coefs[7] + "  " + RABBIT.Report[3].Coefs[8] + "  " + RABBIT.Report[3].Coefs[9] + "  " + RABBIT.Report[3].Coefs[10] + "  " + RABBIT.Report[3].Coefs[11] + "  " + RABBIT.Report[3].Coefs[12]);
                        swCoefs.WriteLine("NIR:     " + RABBIT.Report[0].Coefs[0] + "  " + RABBIT.Report[0].Coefs[1] + "  " + RABBIT.Report[0].Coefs[2] + "  " + RABBIT.Report[0].Coefs[3] + "  " + RABBIT.Report[0].Coefs[4] + "  " + RABBIT.Report[0].Coefs[5] + "  "
                        + RABBIT.Report[0].Coefs[6] + "  " + RABBIT.Report[0].Coefs[7] + "  " + RABBIT.Report[0].Coefs[8] + "  " + RABBIT.Report[0].Coefs[9] + "  " + RABBIT.Report[0].Coefs[10] + "  " + RABBIT.Report[0].Coefs[11] + "  " + RABBIT.Report[0].Coefs[12]);
                        break;
                    case MultiSpectralCamera.Sequoia:
                        // The report row uses entries 1, 0 and 2, followed by "Master". The
                        // coefficient lines map GRE, RED and NIR to entries 1, 0 and 2.
                        swReport.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName) + "  " + RABBIT.Report[1].RMSE + "/" + RABBIT.Report[1].Matches + "  " + RABBIT.Report[0].RMSE + "/" + RABBIT.Report[0].Matches + "  " + RABBIT.Report[2].RMSE + "/"
                        + RABBIT.Report[2].Matches+ " Master");
                        swCoefs.WriteLine(Path.GetFileNameWithoutExtension(imageInfo.Bands[0].ReName));
                        swCoefs.WriteLine("GRE:     " + RABBIT.Report[1].Coefs[0] + "  " + RABBIT.Report[1].Coefs[1] + "  " + RABBIT.Report[1].Coefs[2] + "  " + RABBIT.Report[1].Coefs[3] + "  " + RABBIT.Report[1].Coefs[4] + "  " + RABBIT.Report[1].Coefs[5] + "  "
                        + RABBIT.Report[1].Coefs[6] + "  " + RABBIT.Report[1].Coefs[7] + "  " + RABBIT.Report[1].Coefs[8] + "  " + RABBIT.Report[1].Coefs[9] + "  " + RABBIT.Report[1].Coefs[10] + "  " + RABBIT.Report[1].Coefs[11] + "  " + RABBIT.Report[1].Coefs[12]);
                        swCoefs.WriteLine("RED:     " + RABBIT.Report[0].Coefs[0] + "  " + RABBIT.Report[0].Coefs[1] + "  " + RABBIT.Report[0].Coefs[2] + "  " + RABBIT.Report[0].Coefs[3] + "  " + RABBIT.Report[0].Coefs[4] + "  " + RABBIT.Report[0].Coefs[5] + "  "
                        + RABBIT.Report[0].Coefs[6] + "  " + RABBIT.Report[0].Coefs[7] + "  " + RABBIT.Report[0].Coefs[8] + "  " + RABBIT.Report[0].Coefs[9] + "  " + RABBIT.Report[0].Coefs[10] + "  " + RABBIT.Report[0].Coefs[11] + "  " + RABBIT.Report[0].Coefs[12]);                        
                        swCoefs.WriteLine("NIR:     " + RABBIT.Report[2].Coefs[0] + "  " + RABBIT.Report[2].Coefs[1] + "  " + RABBIT.Report[2].Coefs[2] + "  " + RABBIT.Report[2].Coefs[3] + "  " + RABBIT.Report[2].Coefs[4] + "  " + RABBIT.Report[2].Coefs[5] + "  "
                        + RABBIT.Report[2].Coefs[6] + "  " + RABBIT.Report[2].Coefs[7] + "  " + RABBIT.Report[2].Coefs[8] + "  " + RABBIT.Report[2].Coefs[9] + "  " + RABBIT.Report[2].Coefs[10] + "  " + RABBIT.Report[2].Coefs[11] + "  " + RABBIT.Report[2].Coefs[12]);
                        swCoefs.WriteLine("--------");
                        break;
                    case MultiSpectralCamera.FLIR:
                        // FLIR writes a single RMSE/Matches field, named from Report[0].FileName
                        // rather than from a band, and writes nothing to the coefficient file.
                        swReport.WriteLine(Path.GetFileNameWithoutExtension(RABBIT.Report[0].FileName) + "  " + RABBIT.Report[0].RMSE + "/" + RABBIT.Report[0].Matches);
                        break;
                }
                // Flushing after every image set keeps the finished rows on disk if a later BBR
                // call throws and ends the loop.
                swReport.Flush();
                swCoefs.Flush();
            }
            // Each writer is closed before its underlying stream. This is reached only when every
            // image set has been processed without an exception.
            swReport.Close();
            Report.Close();
            swCoefs.Close();
            Coefs.Close();
        }
        /// <summary>
        /// This runs on the UI thread for each ReportProgress call, so it can set the status text
        /// and bar directly.
        /// </summary>
        void Processing(System.Object sender, ProgressChangedEventArgs e)
        {
            ProcessingText.Text = "Registration:" + e.ProgressPercentage + "%";
            Statusbar.Value = e.ProgressPercentage;
        }
        /// <summary>
        /// e.Error holds any exception thrown in BBR, including failures from RABBIT.BBR or file
        /// access, and its message is shown to the user. No result value is used.
        /// </summary>
        void Finish(System.Object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                ProcessingText.Text = "Finished";
            }
            else
            {
                ProcessingText.Text = "Failed";
                MessageBox.Show(e.Error.Message, "Registration Failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // RABBIT is disposed on both paths. A later run gets a new instance, either from the
            // settings dialog or from the RABBIT constructor.
            RABBIT.Dispose();
        }
        /// <summary>
        /// When no run is active, the whole application shuts down, not just this window. During a
        /// run the user is asked first, and cancelling the close keeps the window and the worker
        /// alive.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (BGW.IsBusy != true)
            {
                Application.Current.Shutdown();
            }
            else
            {
                if (MessageBox.Show("Do you want to clos the application?", "Program Running", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }
        /// <summary>
        /// A new converter window is created on each click, with its mode string "RAW" passed to
        /// the constructor. Close runs after the modal dialog returns.
        /// </summary>
        private void MCA_Converter_Click(object sender, RoutedEventArgs e)
        {
            ConverterWindow RAW = new ConverterWindow("RAW");
            RAW.ShowDialog();
            RAW.Close();
        }

        private void RJPG_Converter_Click(object sender, RoutedEventArgs e)
        {
            ConverterWindow R_JPG = new ConverterWindow("RJPG");
            R_JPG.ShowDialog();
            R_JPG.Close();
        }
        /// <summary>
        /// This shows the About window that was created once with the main window, then closes it
        /// when the modal dialog returns.
        /// </summary>
        private void AboutItem_Click(object sender, RoutedEventArgs e)
        {
            AboutInfo.ShowDialog();
            AboutInfo.Close();
        }

    }
}
