/*
 * Holds one user profile for editing, loads it from and saves it to the resolved IUserService,
 * keeps a paged list of the user's race results, and can remove a result or change the password.
 * All profile properties read and write one shared ProfileModel instance. IsBusy guards profile
 * load, profile save and password change against each other, while IsBusyResults guards results
 * loading and result removal. Before each service call the access token is copied again from
 * UserModel.Instance. Paging state lives in _currentPage: LoadResults resets it to 0, NextPage
 * advances it, and a failed load steps it back.
 */
using Newtonsoft.Json;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using JalnoTo.Properties;
using JalnoTo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// Binding-facing view model; every profile property setter raises its own change notification
    /// so the bound view refreshes field by field.
    /// </summary>
    class ProfileDetailsViewModel : BaseViewModel
    {
        /*-------------------------------------PROPERTIES-------------------------------------*/
        #region PROPERTIES

        private readonly IUserService _restService;

        /// <summary>
        /// Backing store for every profile property; the instance is never replaced, only its
        /// fields are mutated, so GetProfile and Profile always return this same object.
        /// </summary>
        ProfileModel _profileData;

        /// <summary>
        /// Passed to SetProperty so the change notification for IsBusyResults carries this exact
        /// name.
        /// </summary>
        public const string IsBusyResultsPropertyName = "IsBusyResults";
        bool _isBusyResults;

        /// <summary>
        /// Set to true only when the latest results page held 20 or more items, and set to false on
        /// a short page or a failed load.
        /// </summary>
        bool _loadMoreVisibility;
        /// <summary>
        /// Must be filled in before SaveProfileData runs; a successful save copies it into the
        /// displayed fields and then clears it.
        /// </summary>
        public ProfileModel ProfileToSave { get; set; }
        /// <summary>
        /// Requires UserModel.Instance.User to be present, because the token is pushed into the
        /// service while the view model is being built.
        /// </summary>
        public ProfileDetailsViewModel()
        {
            _profileData = new ProfileModel();

            //Resolvemos el servicio
            _restService = DependencyService.Get<IUserService>();

            //Asignamos el token
            _restService.SetToken(UserModel.Instance.User.AccessToken);

            //Inicializamos la lista
            ProfileRacesResults= new ObservableCollection<ResultModel>();
        }

        public bool IsBusyResults
        {
            get { return _isBusyResults; }
            set { SetProperty(ref _isBusyResults, value, IsBusyResultsPropertyName); }
        }

        public int Id
        {
            get { return _profileData.Id; }
            set { _profileData.Id = value; OnPropertyChanged(); }
        }

        public string DisplayName
        {
            get { return _profileData.DisplayName; }
            // A value of exactly "0" is ignored here and in the other profile setters below,
            // leaving the stored field and notifications untouched; null is stored as given.
            set { if (value != "0") { _profileData.DisplayName = value; OnPropertyChanged(); }  }
        }

        public string Name
        {
            get { return _profileData.Name; }
            set { if (value != "0") { _profileData.Name = value; OnPropertyChanged(); } }
        }

        public string SecondName
        {
            get { return _profileData.SecondName; }
            set { if (value != "0") { _profileData.SecondName= value; OnPropertyChanged(); } }
        }

        public string Email
        {
            get { return _profileData.Email; }
            set { if (value != "0") { _profileData.Email = value; OnPropertyChanged(); } }
        }

        public string Club
        {
            get { return _profileData.Club; }
            set { if (value != "0") { _profileData.Club = value; OnPropertyChanged(); } }

        }

        /// <summary>
        /// Private wrapper over Picture; it raises the change for ImageUrl, not for itself, so the
        /// bound image re-reads its composed source.
        /// </summary>
        string _imageUrl
        {
            get { return _profileData.Picture; }
            set { if (value != "0") { _profileData.Picture = value; OnPropertyChanged("ImageUrl"); } }
        }

        public ImageSource ImageUrl
        {
            get
            {
                // The image address is built from Id plus the stored picture extension; for Id 42
                // and Picture "jpg" the path ends in "42.jpg", while a null or empty picture falls
                // back to the blank image.
                if (!string.IsNullOrEmpty(_imageUrl))
                    return ImageSource.FromUri (new Uri("http://www.raceportal.example/img/img_runn/" + Id.ToString() + "." + _imageUrl));
                else
                    return ImageSource.FromUri (new Uri("http://www.raceportal.example/img/img_runn/blank.png"));
            }
            set { } 
        }

        public string Gender
        {
            get { return _profileData.Gender; }
            set { if (value != "0") { _profileData.Gender = value; OnPropertyChanged(); } }
        }

        public string Nif
        {
            get { return _profileData.Nif; }
            set { if (value != "0") { _profileData.Nif = value; OnPropertyChanged(); } }
        }

        public string Country
        {
            get { return _profileData.Country; }
            set { if (value != "0") { _profileData.Country = value; OnPropertyChanged(); } }
        }

        public string Address
        {
            get { return _profileData.Address; }
            set { if (value != "0") { _profileData.Address = value; OnPropertyChanged(); } }
        }

        public string City
        {
            get { return _profileData.City; }
            set { if (value != "0") { _profileData.City = value; OnPropertyChanged(); } }
        }

        public string Region
        {
            get { return _profileData.Region; }
            set { if (value != "0") { _profileData.Region = value; OnPropertyChanged(); } }
        }

        public string Cp
        {
            get { return _profileData.Cp; }
            set { if (value != "0") { _profileData.Cp = value; OnPropertyChanged(); } }
        }

        public string Xip
        {
            get { return _profileData.Xip; }
            set { if (value != "0") { _profileData.Xip = value; OnPropertyChanged(); } }
        }

        public bool LoadMoreVisibility
        {
            get { return _loadMoreVisibility; }
            set { _loadMoreVisibility = value; OnPropertyChanged(); }
        }

        /* Lista de resultados de las carreras */
        ObservableCollection<ResultModel> _profileRacesResults;
        public ObservableCollection<ResultModel> ProfileRacesResults
        {
            get { return _profileRacesResults; }
            set { _profileRacesResults = value; OnPropertyChanged(); }
        }

        /* Lista de comandos para la vista*/
        Command _loadDataProfile;
        Command _saveProfileData;
        /* Paginación */
        int _currentPage;
        /// <summary>
        /// Read-only from outside; only LoadResults, NextResultsPage and the failure rollback in
        /// LoadResultsService change the backing field.
        /// </summary>
        public int CurrentPage
        {
            get { return _currentPage; }
        }
        Command _loadResult;
        #endregion

        /*-------------------------------------COMMANDS-------------------------------------*/
        #region COMMANDS

        public Command LoadDataProfile
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                return _loadDataProfile ??
                    (_loadDataProfile = new Command(async () => await LoadProfile()));
            }
        }

        /// <summary>
        /// Clears any shown error first, then fills the profile fields from the service response.
        /// </summary>
        async Task LoadProfile()
        {
            EsconderError();

            /* Guarda anti-múltiple-llamadas */
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                //Asignamos el token
                SetToken();

                var profileRest = await _restService.GetProfile<ProfileModel>();

                // A null response leaves every field as it was and shows no error.
                if (profileRest != null)
                {
                    // Id is assigned before _imageUrl so the ImageUrl notification raised a few
                    // lines below composes the path with the new Id.
                    Id = profileRest.Id;
                    DisplayName = profileRest.DisplayName;
                    Name = profileRest.Name;
                    SecondName = profileRest.SecondName;
                    Email = profileRest.Email;
                    Club = profileRest.Club;
                    _imageUrl = profileRest.Picture;

                    Gender = profileRest.Gender;
                    Nif = profileRest.Nif;
                    Country = profileRest.Country;
                    Address = profileRest.Address;
                    City = profileRest.City;
                    Region = profileRest.Region;
                    Cp = profileRest.Cp;
                    Xip = profileRest.Xip;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a token problem, shows the generic no-data message;
                // fields assigned before the failure keep their new values.
                MostrarError(Resources.NoData);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /* Comando para guardar los datos editados de perfil */
        public Command SaveProfileData
        {
            get
            {
                return _saveProfileData ??
                    (_saveProfileData = new Command(async () => await SaveProfile()));
            }
        }
        /// <summary>
        /// Sends ProfileToSave and, on success, mirrors it into the displayed fields.
        /// </summary>
        async Task SaveProfile()
        {
            /* Guarda anti-múltiple-llamadas */
            if (IsBusy)
                return;

            IsBusy = true;

            //Asignamos el token
            SetToken();

            try
            {
                // The reply is treated only as text here; its contents are not parsed back into
                // the profile.
                var OkResult = await _restService.SaveProfile<ProfileModel>(ProfileToSave);
                // An empty reply is a profile the server refused, shown as a failed save.
                if (string.IsNullOrEmpty(OkResult))
                    throw new HttpRequestException();

                //Asignamos de nuevo los campos con la respuesta
                SetProfileForEdition(ProfileToSave);
                ProfileToSave = null; // Ponemos el profile a guardar a null para controlar los back-history
            }
            catch (Exception)
            {
                var page = Application.Current.MainPage;
                // On failure ProfileToSave is not cleared, so the pending edits remain available.
                page.DisplayAlert(Resources.Error, Resources.NoProfile, Resources.Ok, Resources.Cancel);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Copies the editable fields through their setters, so "0" values are skipped; Id and
        /// Picture are not copied, and Privacy is written straight to the model without a change
        /// notification.
        /// </summary>
        public void SetProfileForEdition(ProfileModel data)
        {
            DisplayName = data.DisplayName;
            Name = data.Name;
            SecondName = data.SecondName;
            Email = data.Email;
            Club = data.Club;
            Gender = data.Gender;
            Nif = data.Nif;
            Country = data.Country;
            Address = data.Address;
            City = data.City;
            Region = data.Region;
            Cp = data.Cp;
            Xip = data.Xip;
            _profileData.Privacy = data.Privacy;
        }

        /// <summary>
        /// Returns the live backing model rather than a copy, so changes made through it show up in
        /// this view model's getters.
        /// </summary>
        public ProfileModel GetProfile()
        {
            return _profileData;
        }

        public ProfileModel Profile => GetProfile();

        DralelorDatabase _database;

        /// <summary>
        /// The database object is created lazily on first access and then reused.
        /// </summary>
        public DralelorDatabase Database => _database ?? (_database = new DralelorDatabase());


        public Command LoadResults
        {
            get
            {
                return _loadResult ??
                    (_loadResult = new Command(async () =>
                    {
                        // Resetting to page 0 makes LoadResultsService clear the list before
                        // filling it, so a full reload never duplicates rows.
                        _currentPage = 0;
                        await LoadResultsService();
                    }));
            }
        }

        /// <summary>
        /// Appends one page of results for CurrentPage; page 0 starts from an empty list.
        /// </summary>
        async Task LoadResultsService()
        {
            EsconderError();

            /* Guarda anti-múltiple-llamadas */
            if (IsBusyResults)
                return;

            IsBusyResults = true;

            try
            {
                //Asignamos el token
                SetToken();

                //Vaciamos la lista
                if (CurrentPage == 0)
                    ProfileRacesResults.Clear();

                //Hacemos la llamada
                var ResultsData = await _restService.GetMyResults<IEnumerable<ResultModel>>(CurrentPage);

                // A null response leaves LoadMoreVisibility and the list as they were.
                if (ResultsData != null)
                {
                    int cont = 0;
                    foreach (ResultModel result in ResultsData)
                    {
                        ProfileRacesResults.Add(result);
                        cont = cont + 1;
                    }

                    OnPropertyChanged(nameof(ProfileRacesResults));

                    // A full page suggests more exist: 20 items shows the load-more control, while
                    // 7 items hides it.
                    if (cont >= 20)
                    {
                        LoadMoreVisibility = true;
                        EsconderError();
                    }
                    else
                    {
                        LoadMoreVisibility = false;

                        // The empty-results message appears only when the whole list is empty, for
                        // example when page 0 returned nothing.
                        if (ProfileRacesResults.Count <= 0)
                            MostrarError(Resources.NoMyResults);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls the page back so the next NextPage asks for the same page again: a failure
                // on page 2 leaves the counter at 1, and the retry requests 2; page 0 stays 0.
                if (_currentPage > 0)
                    _currentPage--;
                LoadMoreVisibility = false;
                MostrarError(Resources.NoData);
            }
            finally
            {
                IsBusyResults = false;
            }
        }


        /// <summary>
        /// Returns false without calling the service if a results operation is running; on success
        /// the caller must update ProfileRacesResults itself, because nothing is removed from the
        /// list here.
        /// </summary>
        public async Task<bool> RemoveResult(int id)
        {
            /* Respuesta por defecto, no se ha borrado */
            bool resultOk = false;

            EsconderError();

            /* Guarda anti-múltiple-llamadas */
            if (IsBusyResults)
                return resultOk;

            IsBusyResults = true;

            try
            {
                //Asignamos el token
                SetToken();

                //Llamamos al servicio
                resultOk = await _restService.RemoveResult(id);
            }
            catch (Exception ex)
            {
                resultOk=false;
                MostrarError(Resources.NoRemoveResult);
            }
            finally
            {
                IsBusyResults = false;
            }

            return resultOk;

        }

        /* Comando para cargar la siguiente página de resultados */
        public Command NextPage { get { return new Command(async () => await NextResultsPage()); } }
        /// <summary>
        /// The busy check comes before the increment so a tap during a load cannot skip a page
        /// number.
        /// </summary>
        async Task NextResultsPage()
        {
            if (IsBusyResults)
                return;
            //Aumentanmos la página
            _currentPage += 1;
            //Cargamos
            await LoadResultsService();
        }


        public bool IsValidEmailId(string InputEmail)
        {
            string strRegex = @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$";
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(strRegex);

            //se pasa la cadena de entrada y se compara con un string
            if (re.IsMatch(InputEmail))
                return (true);
            else
                return (false);
        }
        #endregion

        /*-------------------------------------METHODS-------------------------------------*/
        #region METHODS

        public void EsconderErrores()
        {
            // Public wrapper so the view can clear the base class error state.
            EsconderError();
        }

        public void MostrarErrorView(string message)
        {
            // Public wrapper so the view can show its own message through the base class error
            // display.
            MostrarError(message);
        }

        /// <summary>
        /// Shares IsBusy with profile load and save, so it returns false without calling the
        /// service while either of those is running.
        /// </summary>
        public async Task<bool> SavePassword(string newPass)
        {
            bool okPass = false;

            EsconderError();

            /* Guarda anti-múltiple-llamadas */
            if (IsBusy)
                return okPass;

            IsBusy = true;

            try
            {
                //Asignamos el token
                SetToken();

                //Llamamos al servicio
                okPass = await _restService.ChangePassword(newPass);
            }
            catch (Exception ex)
            {
                MostrarError(Resources.NoData);
                okPass = false;
            }
            finally
            {
                IsBusy = false;
            }

            return okPass;

        }



        /// <summary>
        /// Re-reads the token on every call, so a token refreshed after construction is used for
        /// later requests.
        /// </summary>
        public void SetToken()
        {
            _restService.SetToken(UserModel.Instance.User.AccessToken);
        }

        #endregion
    }
}
