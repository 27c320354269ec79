/*
 * Drives an upload dialog that sends one content file, plus a thumbnail, to a portal through the
 * EEPortalServices and EEPortalUploadServices calls. The constructor reads the /TYPE and /FILEPATH
 * command-line arguments and restores saved credentials. It then starts a background worker that
 * collects machine details and loads the category list, first from the server and otherwise from a
 * local XML cache. Login and upload each run on their own BackgroundWorker. Upload uses the UserID
 * and the machine details set by the earlier steps, and it zips the content with the thumbnail,
 * sends it, confirms it on the portal and then opens the portal page for it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Eon.Services.ExperienceServices;
using Eon.Services.ExperienceServices.CreatorServices;
using Eon.Services.ExperienceServices.UploadService;
using Microsoft.Win32;
using Microsoft.Practices.Prism.Commands;
using NordeRia.Properties;
using System.Threading;
using System.IO;
using log4net;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Xml.Serialization;
using _7ZipUtil;
using EonCategoryCollection = Eon.Services.ExperienceServices.CreatorServices.EonCategoryCollection;
using EonCategory = Eon.Services.ExperienceServices.CreatorServices.EonCategory;
using EonContent = Eon.Services.ExperienceServices.UploadService.EonContent;

namespace NordeRia
{
    public class MainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        #region Constructors
        /// <summary>
        /// Logger named after the declaring type; every method below writes to it.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Ends the application if either required argument is missing; otherwise it finishes its
        /// setup and leaves the category download running in the background.
        /// </summary>
        public MainWindowViewModel()
        {
            log.Debug("---------------- Start NordeRia ---------- ");
            LoginCommand = new DelegateCommand<object>(LoginCommandExecute);
            UploadCommand = new DelegateCommand<object>(UploadCommandExecute);
            CancelCommand = new DelegateCommand<object>(CancelCommandExecute);
            BrowseThumbnailCommand = new DelegateCommand<object>(BrowseThumbnailCommandExecute);

            // Keys and values are upper-cased, so "/type eoz" is stored as "/TYPE" → "EOZ", which
            // matches the upper-case cases in ConvertFileFormat.
            Dictionary<string, string> argUtil = new Dictionary<string, string>();
            string[] args = System.Environment.GetCommandLineArgs();

            //0 is the path of this exe
            for (int i = 1; i < args.Length; i += 2)
            {
                // Arguments are read as name/value pairs: the name is at i and its value at i + 1.
                argUtil.Add(args[i].ToUpper(), args[i + 1].ToUpper());
            }

            // The upload format is fixed here from the command line and is only read later by
            // PrepareContentMetadata.
            if (argUtil.ContainsKey("/TYPE"))
                FormatTypeStr = argUtil["/TYPE"];
            else
            {
                MessageBox.Show("Fatal error! Missing /Type argument.\nPlease contact www.vendor.example/support");
                log.Error("Missing /Type argument.\nPlease contact www.vendor.example/support");

                // Shutdown does not stop this constructor, so the return is needed to skip the
                // rest of the setup.
                Application.Current.Shutdown();
                return;
            }


            if (argUtil.ContainsKey("/FILEPATH"))
                this.ContentFilePath = argUtil["/FILEPATH"];
            else
            {
                MessageBox.Show("Fatal error! Missing /Filepath argument.\nPlease contact www.vendor.example/support");
                log.Error("Missing /Filepath argument.");

                Application.Current.Shutdown();
                return;
            }


            //remmber credential settings
            if (!string.IsNullOrEmpty(Settings.Default.Username) && !string.IsNullOrEmpty(Settings.Default.Password))
            {
                // The fields are written directly because the Username, Password and IsRememberMe
                // setters raise no change notification, so each one is announced by hand.
                _Username = Settings.Default.Username;
                OnPropertyChanged("Username");
                // The stored password is the DPAPI-protected Base64 text written by
                // ProtectPassword after a login with IsRememberMe set.
                _Password = UnprotectPassword(Settings.Default.Password);
                OnPropertyChanged("Password");

                _IsRememberMe = true;
                OnPropertyChanged("IsRememberMe");
            }


            // GetTempFileName already returns a full path, so Combine returns that path and ".jpg"
            // is appended to it.
            string tempThumbnailPath = Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".jpg");

            // Looks for a thumbnail beside the content file, e.g. C:\X\CAR.EOP →
            // C:\X\CAR_Thumbnail_0.png.
            string thumbnailPath = Path.Combine(Path.GetDirectoryName(ContentFilePath), Path.GetFileNameWithoutExtension(ContentFilePath) + "_Thumbnail_0.png");

            if (File.Exists(thumbnailPath))
            {
                // An existing thumbnail is converted to JPEG in a temp file, so the user's file is
                // never changed or sent as it is.
                ImageToJPG(thumbnailPath, tempThumbnailPath, false);
                ThumbnailPath = tempThumbnailPath;
            }
            

            //try to get the category list from server
            BackgroundWorker bw = new BackgroundWorker();
            // Runs DelayInitialize on a thread-pool thread so the window is not blocked by the
            // network calls.
            bw.DoWork += (sender, e) => DelayInitialize();
            // RunWorkerCompleted is raised through the synchronization context captured at
            // RunWorkerAsync, so on the UI thread it cannot run before the flag is set to true
            // just below.
            bw.RunWorkerCompleted += (sender, e) => { IsDownloadingCategoryList = false; };
            bw.RunWorkerAsync();
            IsDownloadingCategoryList = true;
        }

        /// <summary>
        /// Runs on the background worker: it fills currentMachineInformation for login and fills
        /// _CategoryList either online or from the cache.
        /// </summary>
        private void DelayInitialize()
        {

            // This runs outside the try, so an exception here goes to the worker's Error and the
            // category list is never loaded.
            this.currentMachineInformation = CollectMachineInformation();
            try
            {
                //get the online catgories from EEP
                if (!RetrieveCategoryList())
                {
                    //get the cached     
                    log.Warn("Unable to retrieve the online category list. Load the cached category list");
                    // LoadCategoryList clears the list first, which drops any entries that a
                    // failed online attempt already added.
                    LoadCategoryList();
                }                
            }
            catch (Exception ex)
            {
                // Replaces the collection with a new empty one if anything escapes the
                // retrieve-or-load step.
                _CategoryList = new EonCategoryCollection();
                log.Error("Unable to get the category list. Initialize the empty list. Exception:", ex);
            }
        }
        #endregion


        #region Data Members
        /// <summary>
        /// Index into the privacy list, with 0 = Public, 1 = ShareLink and 2 = Private, which
        /// ConvertPrivacySetting turns into the service enum.
        /// </summary>
        public int PrivacySettingID { get; set; }
        public ICommand LoginCommand { get; internal set; }
        public ICommand UploadCommand { get; internal set; }
        public ICommand CancelCommand { get; internal set; }
        public ICommand BrowseThumbnailCommand { get; internal set; }

        /// <summary>
        /// Built on the first read and reused after that, so the view keeps wrapping whatever
        /// collection _CategoryList held at that time.
        /// </summary>
        private ListCollectionView _CategoryListCollection;
        public ICollectionView CategoryCollectionView
        {
            get
            {
                if (_CategoryListCollection == null)
                {
                    _CategoryListCollection = new ListCollectionView(_CategoryList);
                    return _CategoryListCollection;
                } 
                else
                    return _CategoryListCollection;
            }           
        }

        /// <summary>
        /// Built together with the view on its first read; the IDs 0–2 match the cases in
        /// ConvertPrivacySetting.
        /// </summary>
        private List<PrivacySetting> privacySettings;

        private ListCollectionView _PrivacySettingCollectionView;
        public ICollectionView PrivacySettingCollectionView
        {
            get
            {
                if (_PrivacySettingCollectionView == null)
                {
                    privacySettings = new List<PrivacySetting>()
                    {
                        new PrivacySetting(){ID= 0, Name = "Public"},
                        new PrivacySetting(){ID= 1, Name = "ShareLink"},
                        new PrivacySetting(){ID= 2, Name = "Private"}
                    };

                    _PrivacySettingCollectionView = new ListCollectionView(this.privacySettings);
                    return _PrivacySettingCollectionView;
                }
                else
                    return _PrivacySettingCollectionView;
            }
        }

        //catagory list
        private EonCategoryCollection _CategoryList = new EonCategoryCollection();

        /// <summary>
        /// Upper-case format code taken from /TYPE and mapped to a FileFormat at upload time.
        /// </summary>
        private string FormatTypeStr;  //eop, eoz, edz, emz?
       

        //cached category path
        private string CategoryLocalPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Vendor Labs\\\\NordeRia"), "categories.metadata");

        /// <summary>
        /// Saved credentials set this to true; LoginCommandExecute reads it to decide whether to
        /// store the credentials.
        /// </summary>
        bool _IsRememberMe;
        public bool IsRememberMe
        {
            get { return _IsRememberMe; }
            set { _IsRememberMe = value; }
        }

        string _Username;
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }

        string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        /// <summary>
        /// Set only by a successful login and then sent as the owner in the upload metadata.
        /// </summary>
        public int UserID { get; private set; }

        string _ContentName;
        public string ContentName
        {
            get { return _ContentName; }
            set { _ContentName = value; }
        }

        string _ContentDescription;
        public string ContentDescription
        {
            get { return _ContentDescription; }
            set { _ContentDescription = value; }
        }

        int _CategoryID;
        public int CategoryID
        {
            get { return _CategoryID; }
            set { _CategoryID = value; }
        }

        /// <summary>
        /// Always points at a JPEG temp copy made by ImageToJPG; PreUploadCheck requires that it
        /// exists, and PackageContent zips it.
        /// </summary>
        string _ThumbnailPath;
        public string ThumbnailPath
        {
            get { return _ThumbnailPath; }
            set { _ThumbnailPath = value; OnPropertyChanged("ThumbnailPath"); }
        }


        /// <summary>
        /// Upper-cased path from /FILEPATH; Windows paths are case-insensitive, so File operations
        /// on it still work.
        /// </summary>
        string _ContentFilePath;
        public string ContentFilePath
        {
            get { return _ContentFilePath; }
            set { _ContentFilePath = value; }
        }


        bool _IsAuthenticated;
        public bool IsAuthenticated
        {
            get { return _IsAuthenticated; }
            private set { _IsAuthenticated = value; OnPropertyChanged("IsAuthenticated"); }
        }

        bool _IsAuthenticating;
        public bool IsAuthenticating
        {
            get { return _IsAuthenticating; }
            private set { _IsAuthenticating = value; OnPropertyChanged("IsAuthenticating"); }
        }

        bool _IsUploading;
        public bool IsUploading
        {
            get { return _IsUploading; }
            private set { _IsUploading = value; OnPropertyChanged("IsUploading"); }
        }

        /// <summary>
        /// True while the constructor's worker is fetching categories.
        /// </summary>
        bool _IsDownloadingCategoryList;
        public bool IsDownloadingCategoryList
        {
            get
            {
                return _IsDownloadingCategoryList;
            }
            private set
            {
                _IsDownloadingCategoryList = value;
                OnPropertyChanged("IsDownloadingCategoryList");
            }
        }
        #endregion


        #region Methods

        /// <summary>
        /// Validates the credentials on a worker thread and updates IsAuthenticating and
        /// IsAuthenticated on the UI thread when it finishes.
        /// </summary>
        private void LoginCommandExecute(object obj)
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (sender, e) =>
                {
                    // Sends the machine details that DelayInitialize collected along with the user
                    // name and password.
                    UserData ud = EEPortalServices.ValidateUser(_Username, _Password, this.currentMachineInformation);
                    e.Result = ud;
                };
            bw.RunWorkerCompleted += (sender, e) =>
                {
                    IsAuthenticating = false;

                    // Any exception thrown by ValidateUser arrives here as e.Error and counts as a
                    // failed login.
                    if (e.Error != null)
                    {
                        MessageBox.Show("Unable to authenticate", "Login fail", MessageBoxButton.OK, MessageBoxImage.Information);
                        IsAuthenticated = false;
                        return;
                    }

                    IsAuthenticated = true;

                    UserData userData = e.Result as UserData;

                    // The UserID kept here is what PrepareContentMetadata later puts on the
                    // uploaded content.
                    UserID = userData.UserID;

                    //write the settings
                    if (IsRememberMe)
                    {
                        Settings.Default.Username = _Username;
                        // Only the DPAPI-protected form is written to the user-scoped settings
                        // file.
                        Settings.Default.Password = ProtectPassword(_Password);
                        Settings.Default.Save();
                    }

                };
            bw.RunWorkerAsync();
            IsAuthenticating = true;
        }

        /// <summary>
        /// Encrypts with DPAPI for the current Windows user and returns Base64, so only that user
        /// on that machine can decrypt it; a null password is stored as empty.
        /// </summary>
        private static string ProtectPassword(string password)
        {
            byte[] data = Encoding.UTF8.GetBytes(password ?? string.Empty);
            return Convert.ToBase64String(ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses ProtectPassword; if the text is not Base64 or cannot be decrypted for this
        /// user, it is returned unchanged and used as the password.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            try
            {
                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(data);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        private void BrowseThumbnailCommandExecute(object obj) 
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Browse for thumbnail image...";
            dlg.Filter = "Image Files|*.gif;*.jpg;*.jpeg;*.jpe;*.jfif;*.png;*.bmp;*.dib;*.wmf;*.art;*.ico";
            // Several files can be picked, but only dlg.FileName, the first selection, is used.
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == true)
            {
                if (File.Exists(dlg.FileName))
                {
                    // As in the constructor, the thumbnail becomes a new JPEG temp file and
                    // ThumbnailPath is pointed at it, which raises a change notification.
                    string resFile = Path.Combine(Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".jpg");
                    ImageToJPG(dlg.FileName, resFile, false);
                    ThumbnailPath = resFile;
                }
            }  
        }

        /// <summary>
        /// This function converts any type of image to jpg.
        /// </summary>
        /// <param name="src">Source image path</param>
        /// <param name="des">Destination image path</param>
        /// <param name="isdeletesource">Delete source after converting ?</param>
        public static void ImageToJPG(string src, string des, bool isdeletesource)
        {
            // Read into system image
            Image img = Image.FromFile(src);
            // save as jpg
            img.Save(des, System.Drawing.Imaging.ImageFormat.Jpeg);

            //free memory
            img.Dispose();


            // Both callers pass false, so the source image is kept.
            if (isdeletesource)
            {
                File.Delete(src);
            }

            return;
        }

        /// <summary>
        /// Checks the form on the UI thread first, because PreUploadCheck shows message boxes, then
        /// runs DoUpload on a worker.
        /// </summary>
        private void UploadCommandExecute(object obj)
        {
            if (!PreUploadCheck())
                return;

            BackgroundWorker bw = new BackgroundWorker();

            bw.DoWork += 
                (sender, e) =>
                {
                    bool bRes = DoUpload();
                    e.Result = bRes;
                };

            bw.RunWorkerCompleted += (sender, e) =>
            {
                IsUploading = false;

                if (e.Error != null)
                {
                    log.Error("Exception when uploading", e.Error);
                }

                // Error is tested first because reading e.Result after a failed DoWork throws; the
                // && stops that read.
                if (e.Error == null && (bool)e.Result)
                {
                    MessageBox.Show("Congratulation! Your content is uploaded successfully to EON Experience.");
                    // A confirmed upload ends the application; any other result leaves the form
                    // open so the user can try again.
                    Application.Current.Shutdown();
                }
                else
                {
                    MessageBox.Show("Unable to upload content to the EON Experience server");
                }
            };

            bw.RunWorkerAsync();
            IsUploading = true;
        }

        private void CancelCommandExecute(object obj)
        {
            Application.Current.Shutdown();
        }


        /// <summary>
        /// Builds the login record: host and domain name, the application name and build, the
        /// machine ID and one physical address for each network interface.
        /// </summary>
        private EonUserLoginInformation CollectMachineInformation()
        {
            EonUserLoginInformation machine = new EonUserLoginInformation();

            //Current system information.
            IPGlobalProperties compProperties = IPGlobalProperties.GetIPGlobalProperties();
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            string mid = GenerateMachineID();

            //Set machine name.
            machine.MachineName = compProperties.HostName;

            //Set domain name.
            machine.MachineDomainName = compProperties.DomainName;

            //assign the number of mac addresses.
            machine.MacAddresses = new string[networkInterfaces.Length];

            // Setting application information
            machine.ApplicationName = "EON Creator";
            machine.ApplicationBuild = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            //set machine ID in order to identify each to enforce a single work-station license.
            machine.MachineID = mid;

            //Set hardware data
            int networkAdapterCount = 0;

            // Entry i of MacAddresses belongs to network interface i; an interface with no
            // hardware address gives an empty string.
            foreach (NetworkInterface adapter in networkInterfaces)
            {
                adapter.GetIPProperties();
                machine.MacAddresses[networkAdapterCount] = adapter.GetPhysicalAddress().ToString();
                networkAdapterCount++;
            }

            return machine;
        }
        
        /// <summary>
        /// Generates a unique id per computer
        /// </summary>
        /// <returns>Adapter and processor string ID</returns>
        private string GenerateMachineID()
        {
            // The ID is the first processor's ProcessorId followed by the address of the first
            // Ethernet adapter, e.g. "ABC" + "001122334455" → "ABC001122334455".
            string machineId = string.Empty;

            //Processor
            try
            {
                // If the WMI query fails, the empty catch leaves the ID as the adapter address
                // alone.
                System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_Processor");
                System.Management.ManagementObjectCollection moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    if (machineId == string.Empty)
                    {
                        machineId = mo.Properties["ProcessorId"].Value.ToString();
                        break;
                    }
                }

            }
            catch (Exception)
            {

            }


            //MAC
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface adapter in networkInterfaces)
            {
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    // Only the first Ethernet interface is used; with none present, the ID is just
                    // the processor part, and it can be empty.
                    machineId += adapter.GetPhysicalAddress().ToString();
                    break;
                }

            }

            return machineId;
        }

        //return true if the list is retrieved successfully
        private bool RetrieveCategoryList()
        {
            // Returns true only when the list holds at least one category and the cache was
            // written; any exception, including one rethrown by SaveCategoryList, gives false.
            try
            {
                EonCategoryCollection categories = EEPortalServices.GetCategoryList();

                if (categories != null)
                {
                    if (_CategoryList != null)
                    {
                        // Adds only the top-level categories (ParentID 0) to the list, without
                        // clearing it first.
                        foreach (EonCategory c in categories)
                        {
                            //only including the top category
                            if (c.ParentID == 0)
                                _CategoryList.Add(c);
                        }
                    }
                }

                //save the updated list to local disk
                if(_CategoryList !=null && _CategoryList.Count > 0)
                {
                    // The cache is rewritten only when the online list is not empty, so an empty
                    // server reply never replaces a good cache.
                    SaveCategoryList();
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                log.Error("Unable to retrieve category from online server", ex);
                return false;
            }


        }

        private void SaveCategoryList()
        {
            //try to serialize the category object list to the local cache file
            if (_CategoryList != null)
            {
                System.IO.Stream fs = null;
                try
                {
                    // Creates the application-data folder the first time; FileMode.Create then
                    // overwrites any older cache.
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(CategoryLocalPath));
                    fs = new System.IO.FileStream(CategoryLocalPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                    XmlSerializer xmlSer = new XmlSerializer(typeof(EonCategoryCollection));
                    xmlSer.Serialize(fs, _CategoryList);

                    //commit the change
                    fs.Flush();
                }
                catch (Exception ex)
                {
                    log.Error("Fail to SaveContentMetadataToLocalStorage", ex);
                    // The exception is rethrown so that RetrieveCategoryList reports failure and
                    // DelayInitialize falls back to the cache.
                    throw ex;
                }
                finally
                {
                    if (fs != null)
                        fs.Close();
                }
            }           
        }

        //return true if the list is retrieved successfully
        private bool LoadCategoryList()
        {
            // Fills _CategoryList from the XML cache and returns false when the cache is missing,
            // cannot be read or has no top-level entries.
            System.IO.Stream fs = null;
            try
            {
                // The list is cleared before the file is opened, so a missing cache leaves it
                // empty rather than partly filled.
                _CategoryList.Clear();

                fs = new System.IO.FileStream(CategoryLocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                XmlSerializer xmlSer = new XmlSerializer(typeof(EonCategoryCollection));
                fs.Flush();

                // The cache holds the same collection type that SaveCategoryList serialized, so an
                // invalid file ends in the catch.
                EonCategoryCollection categories = xmlSer.Deserialize(fs) as EonCategoryCollection;

                // The cache is filtered to ParentID 0 again, as the online path does.
                if (_CategoryList != null && categories != null)
                {
                    foreach (EonCategory c in categories)
                    {
                        //only including the top category
                        if (c.ParentID == 0)
                            _CategoryList.Add(c);
                    }                   
                }


                if (_CategoryList != null && _CategoryList.Count > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                log.Error("Fail to load Category List from Local Storage Path", ex);
                return false;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Maps PrivacySettingID to the service enum in the same way as ConvertPrivacySetting; an
        /// unknown ID gives Public.
        /// </summary>
        private PrivacySettingType PrivacySetting()
        {
            switch (this.PrivacySettingID)
            {
                case 0:
                    return PrivacySettingType.Public;
                case 1:
                    return PrivacySettingType.ShareWithLink;
                case 2:
                    return PrivacySettingType.Private;
                default:
                    return PrivacySettingType.Public;
            }
        }

        /// <summary>
        /// Checks run in the order the user would fix them, and only the first problem found is
        /// shown before it returns false.
        /// </summary>
        private bool PreUploadCheck()
        {
            if (string.IsNullOrWhiteSpace(ContentName))
            {
                MessageBox.Show("Please provide name of your content.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            //name validation
            Regex nameRegex = new Regex("^[a-zA-Z0-9\\s]*$");//allow only alphabet, number and space
            // The name pattern allows only ASCII letters, digits and whitespace, so "My Car 2"
            // passes and "Car-2" fails.
            Regex emptyStringRegex = new Regex("^[\\s]*$");//disallow empty

            if (!nameRegex.IsMatch(ContentName) || emptyStringRegex.IsMatch(ContentName))
            {
                MessageBox.Show("You have provided an invalid name. Name should contain only alphanumeric characters", "Invalid name");

                return false;
            }



            if (string.IsNullOrWhiteSpace(ContentDescription))
            {
                MessageBox.Show("Please provide description of your content.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // A CategoryID of 0 means no category was chosen, since the top-level categories kept
            // all have ParentID 0 and not ID 0.
            if (CategoryID == 0)
            {
                MessageBox.Show("Please select suitable category for your content.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }


            // File.Exists gives false for a null path, which covers the case where no thumbnail
            // was found or chosen.
            if (!File.Exists(ThumbnailPath))
            {
                MessageBox.Show("Please provide the thumbnail for the content before importing.", "Error Message", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// Zips the content file and the thumbnail JPEG into a randomly named temp archive;
        /// DoUpload deletes it afterwards.
        /// </summary>
        private string PackageContent()
        {
            string des = Path.Combine(Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".zip");

            List<string> lstFiles = new List<string>();
            lstFiles.Add(ContentFilePath);
            lstFiles.Add(ThumbnailPath);

            Util.ZipEoSFile(lstFiles.ToArray(), des, "");

            return des;
        }

        /// <summary>
        /// 0 → Public, 1 → ShareWithLink, 2 → Private, and any other value → Public.
        /// </summary>
        private PrivacySettingType ConvertPrivacySetting(int id)
        {
            switch (id)
            {
                case 0:
                    return PrivacySettingType.Public;
                case 1:
                    return PrivacySettingType.ShareWithLink;
                case 2:
                    return PrivacySettingType.Private;
                default:
                    return PrivacySettingType.Public;
            }
        }



        /// <summary>
        /// Matches case-insensitively, so "eoz" and "EOZ" both give FileFormat.EOZ; an unrecognised
        /// code gives FileFormat.None.
        /// </summary>
        private FileFormat ConvertFileFormat(string FormatString)
        {
            switch (FormatString.ToUpper())
            {
                case "EOP":
                    return FileFormat.EOP;
                case "EOZ":
                    return FileFormat.EOZ;
                case "EDZ":
                    return FileFormat.EDZ;
                case "EMZ":
                    return FileFormat.EMZ;
                default:
                    return FileFormat.None;
            }

        }
        /// <summary>
        /// Fills the upload record from the form fields, the UserID from login and the format from
        /// /TYPE.
        /// </summary>
        private EonContent PrepareContentMetadata()
        {
            //prepare the metadata for the file to be uploaded
            EonContent content = new EonContent();
            content.FileName = Path.GetFileName(this.ContentFilePath);
            // The thumbnail name is the temp file name that was put in the zip, so it matches the
            // entry in the archive.
            content.ThumbnailName = Path.GetFileName(ThumbnailPath);
            content.Name = this.ContentName;
            content.Description = this.ContentDescription;
            // For a content file named CAR.EOP the keyword becomes "mobile CAR.EOP".
            content.Keyword = "mobile " + content.FileName;
            content.Categories = new Eon.Services.ExperienceServices.UploadService.EonCategoryCollection();
            // Only the one selected category is sent, and it is identified by its ID alone.
            content.Categories.Add(new Eon.Services.ExperienceServices.UploadService.EonCategory() { ID = this.CategoryID });
            content.ContentType = Eon.Services.ExperienceServices.UploadService.ColiseumType.Experience;
            content.PrivacySetting = ConvertPrivacySetting(PrivacySettingID);
            content.UserID = this.UserID;

            content.EonFormat = ConvertFileFormat(this.FormatTypeStr);

            return content;
        }

        /// <summary>
        /// Runs on the upload worker and returns true only when the upload succeeds and the portal
        /// then reports the content with a type other than None.
        /// </summary>
        public bool DoUpload()
        {
            bool bSucceed = false;
            FileStream rd = null;
            // packageFilePath starts as null so that the finally block deletes only a package
            // PackageContent actually made; the stream is closed before the delete because an open
            // file cannot be removed.
            string packageFilePath = null;

            try
            {
                packageFilePath = PackageContent();

                //open package to be uploaded
                rd = File.OpenRead(packageFilePath);

                EonContent content = PrepareContentMetadata();

                // The size sent in the metadata is the length of the zip, not of the original
                // content file.
                content.FileSize = (int)rd.Length;

                log.Debug("Started uploading local eop to portal " + content.Name);

                //upload file to portal
                int portalContentId = -1;
                string packageResult;
                // The service returns the new content ID through portalContentId; -1 is left there
                // if it is never set.
                bSucceed = EEPortalUploadServices.UploadEonContent(content, rd, out portalContentId, out packageResult);

                if (bSucceed)
                {
                    // Reads the content back to confirm that the portal has registered it.
                    Eon.Services.ExperienceServices.CreatorServices.EonContent c = EEPortalServices.GetContent(portalContentId, content.EonFormat);

                    if (c != null && c.ColiseumType != Eon.Services.ExperienceServices.CreatorServices.ColiseumType.None)
                    {
                        // On success the detail page is opened with the new ID as the query, e.g.
                        // ModelDetailPage + "?cid=42".
                        log.Debug("Finished uploading local eop to portal, contentID " + portalContentId + " with name " + content.Name);

                        //spawn browser
                        Process.Start(Settings.Default.ModelDetailPage + "?cid=" + portalContentId);
                    }
                    else
                    {
                        log.Debug("EMZ uploaded, but cannot be found in portal.");
                        // A content item that cannot be found, or whose type is None, is reported
                        // as a failed upload even though sending it succeeded.
                        bSucceed = false;
                    }
                }
                
            }
            catch (Exception ex)
            {
                log.Error("Exception when uploading to EEP", ex);
                bSucceed = false;
            }
            finally
            {
                //close uploading stream
                if (rd != null)
                    rd.Close();

                //delete rpocessing data
                if (packageFilePath != null && File.Exists(packageFilePath))
                    File.Delete(packageFilePath);
            }

            return bSucceed;
        }

        #endregion


        #region notify property changed

        /// <summary>
        /// Backing delegate for PropertyChanged; the add and remove accessors below update it
        /// atomically.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler PropertyChangedEventHandler;
        /// <summary>
        /// Filled by DelayInitialize on the background worker and passed to ValidateUser at login.
        /// </summary>
        protected EonUserLoginInformation currentMachineInformation;

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are dropped from non-debug builds.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough()]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, 
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // The auto-property defaults to false and its setter is private, so the exception
                // is thrown only if a subclass overrides it to return true.
                if (this.ThrowOnInvalidPropertyName)
                {
                    throw new Exception(msg);
                }
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Compare-and-swap loop: the combined delegate is stored only if the field still holds
            // the value read earlier; otherwise it reads again and retries.
            add
            {
                // This is a lock-free lock.
                PropertyChangedEventHandler original = this.PropertyChangedEventHandler;
                PropertyChangedEventHandler assumed;

                do
                {
                    assumed = original;

                    PropertyChangedEventHandler newPropertyChanged =
                        (PropertyChangedEventHandler)Delegate.Combine(assumed, value);
                    // CompareExchange returns the value that was in the field, so the loop ends
                    // only when that value equals the assumed one.
                    original = System.Threading.Interlocked.CompareExchange(
                        ref this.PropertyChangedEventHandler, newPropertyChanged, assumed);
                }
                while (original != assumed);
            }
            // Same retry loop as add, using Delegate.Remove to take the handler out of the
            // delegate.
            remove
            {
                // This is a lock-free lock.
                PropertyChangedEventHandler original = this.PropertyChangedEventHandler;
                PropertyChangedEventHandler assumed;

                do
                {
                    assumed = original;

                    PropertyChangedEventHandler newPropertyChanged =
                        (PropertyChangedEventHandler)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange(
                        ref this.PropertyChangedEventHandler, newPropertyChanged, assumed);
                }
                while (original != assumed);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reads the delegate into a local once, so a handler removed on another thread cannot
            // make it null between the check and the call.
            PropertyChangedEventHandler eh = this.PropertyChangedEventHandler;

            if (eh != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                eh(this, e);
            }
        }
        /// <summary>
        /// Delegates to OnDispose, which does nothing here and is left for subclasses to override.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
        #endregion
    }

    /// <summary>
    /// ID and display-name pair for the privacy list; its ID is the value kept in PrivacySettingID.
    /// </summary>
    class PrivacySetting
    {
        public int ID { set; get; }

        public string Name { set; get; }

    }
}
