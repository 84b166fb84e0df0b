using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using System.Net.Http;
using Newtonsoft.Json;
using JalnoTo.Helpers;
using JalnoTo.Services.Social;

namespace JalnoTo.ViewModels
{
    /// <summary>
    /// ViewModel para el detalle de carrera.
    /// </summary>
    public class RaceDetailViewModel : BaseViewModel
    {
        private readonly IRaceService _restService;
        private readonly IUserService _userService;
        RaceModel _raceDetail;
        string _title;  
        bool _isScheduler;
        bool _isCalendar;
        DateTime _data;
        String shareUrlFacebook = null;
        String shareBodyFacebook = null;
        bool _comoLlegarExist;
        int _commentsCount;
        string _commentsText;
        int _numberOfValorations;
        ValorationModel _valoration;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RaceDetailViewModel()
        {
            _raceDetail = new RaceModel();
            _restService = DependencyService.Get<IRaceService>();
            _userService = DependencyService.Get<IUserService>();
            ComoLlegarExist = false;
        }

        /// <summary>
        /// Titulo de la carrera
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged(TitlePropertyName);
            }
        }

        /// <summary>
        /// Define si la carrera esta en el calendario
        /// </summary>
        public bool IsScheduler
        {
            get { return _isScheduler; }
            set
            {

                _isScheduler = value;
                OnPropertyChanged("IsScheduler");
            }
        }

        /// <summary>
        /// Define si el boton de calendario esta habilitado o no
        /// </summary>
        public bool IsCalendar
        {
            get { return _isCalendar; }
            set
            {

                _isCalendar = value;
                OnPropertyChanged("IsCalendar");
            }
        }

        /// <summary>
        /// Id de la carrera
        /// </summary>
        public int Id
        {
            get { return _raceDetail.Id; }
            set
            {
                _raceDetail.Id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Nombre de la carrera
        /// </summary>
        public string Name
        {
            get { return _raceDetail.Name; }
            set
            {
                // The value "0" is ignored, so the previous name stays in place and no change is
                // raised.
                if (value != "0")
                {
                    _raceDetail.Name = value;
                    OnPropertyChanged("Name");
                }

            }
        }

        /// <summary>
        /// Fecha de la carrera
        /// </summary>
        public DateTime Data
        {
            get { return _data; }
            set
            {

                _data = value;
                OnPropertyChanged("Data");
            }
        }

        /// <summary>
        /// Comunidad Autonoma de la carrera
        /// </summary>
        public string Area
        {
            get { return _raceDetail.Area; }
            set
            {
                _raceDetail.Area = value;
                OnPropertyChanged("Area");
            }
        }

        /// <summary>
        /// Modalidad de la carrera
        /// </summary>
        public string Type
        {
            get { return _raceDetail.Type; }
            set
            {
                _raceDetail.Type = value;
                OnPropertyChanged("Type");
            }
        }

        /// <summary>
        /// Lugar de celebracion de la carrera
        /// </summary>
        public string Place
        {
            get { return _raceDetail.Place; }
            set
            {
                _raceDetail.Place = value;
                OnPropertyChanged("Place");
            }
        }

        /// <summary>
        /// Distancia en metros de la carrera
        /// </summary>
        public int Distance
        {
            get { return _raceDetail.Distance; }
            set
            {
                _raceDetail.Distance = value;
                OnPropertyChanged("Distance");
            }
        }

        /// <summary>
        /// Longitud del lugar donde se celebra la carrera
        /// </summary>
        public string Longitude
        {
            get { return _raceDetail.Longitude; }
            set
            {
                _raceDetail.Longitude = value;
                OnPropertyChanged("Longitude");
            }
        }

        /// <summary>
        /// Latitud del lugar donde se celebra la carrera
        /// </summary>
        public string Latitude
        {
            get { return _raceDetail.Latitude; }
            set
            {
                _raceDetail.Latitude = value;
                OnPropertyChanged("Latitude");
            }
        }

        /// <summary>
        /// Numero de editiones de la carrera
        /// </summary>
        public string Editions
        {
            get { return _raceDetail.Editions; }
            set
            {
                _raceDetail.Editions = value;
                OnPropertyChanged("Editions");
            }
        }

        /// <summary>
        /// Hora sde celebracion de la carrera
        /// </summary>
        public string Time
        {
            get { return _raceDetail.Time; }
            set
            {
                _raceDetail.Time = value;
                OnPropertyChanged("Time");
            }
        }

        /// <summary>
        /// Precio de inscripcion de la carrera
        /// </summary>
        public string Price
        {
            get
            {
                // Null or empty prices show as an empty string rather than a bare " €"; otherwise
                // the euro sign is appended, e.g. "15" shows as "15 €".
                if (String.IsNullOrEmpty(_raceDetail.Price))
                {
                    return "";
                }
                else
                {
                    return _raceDetail.Price + " €";
                }
            }
            set
            {
                _raceDetail.Price = value;
                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// Organizador de la carrera
        /// </summary>
        public string Organizer
        {
            get { return _raceDetail.Organizer; }
            set
            {
                _raceDetail.Organizer = value;
                OnPropertyChanged("Organizer");
            }
        }

        /// <summary>
        /// Enlace a la pagina web de la carrera
        /// </summary>
        public string Web
        {
            get { return _raceDetail.Web; }
            set
            {
                _raceDetail.Web = value;
                OnPropertyChanged("Web");
            }
        }

        public bool ComoLlegarExist
        {
            get { return _comoLlegarExist; }
            set
            {
                _comoLlegarExist = value;
                OnPropertyChanged("ComoLlegarExist");
            }
        }

        public int CommentsCount
        {
            get { return _commentsCount; }
            set
            {
                _commentsCount = value;
                // Assigning CommentsText does not store anything; it only raises the change so the
                // bound label reads the new count.
                CommentsText = "";
                OnPropertyChanged("CommentsCount");
            }
        }

        public string CommentsText
        {
            // Built from the current count each time, e.g. a count of 3 gives the resource title
            // followed by " (3)".
            get { return Properties.Resources.CommentsPageTitle + " (" + _commentsCount + ")"; }
            set
            {
                OnPropertyChanged("CommentsText");
            }
        }

        public int NumberOfValorations
        {
            get { return _numberOfValorations;}
            set
            {
                _numberOfValorations = value;
                OnPropertyChanged("NumberOfValorations");
            }
        }

        public ValorationModel Valoration
        {
            get { return _valoration; }
            set
            {
                _valoration = value;
                // Keeps NumberOfValorations in step with the model; value must not be null here,
                // since Persons is read from it.
                NumberOfValorations = value.Persons;
            }
        }

        /// <summary>
        /// Comando para cargar los datos de la carrera
        /// </summary>
        Command _loadData;

        public Command LoadData
        {
            get
            {
                return _loadData ??
                    (_loadData = new Command(async () => await LoadRaceDetail()));

            }
        }

        /// <summary>
        /// Método encargado de cargar los datos de la carrera en la vista
        /// </summary>
        async Task LoadRaceDetail()
        {
            EsconderError();
            // A load is skipped while another busy operation runs, so a second tap does not start
            // an overlapping request.
            if (!IsBusy)
            {
                IsBusy = true;
                try
                {
                    try
                    {
                        var raceDetail = await _restService.GetRace<RaceModel>(Id);
                        if (raceDetail != null)
                        {
                            // The fetched model replaces the backing object first, so the setters
                            // below write into it and raise change notifications for the bound
                            // view.
                            _raceDetail = raceDetail;
                            Id = raceDetail.Id;
                            Name = raceDetail.Name;
                            Area = raceDetail.Area;
                            Place = raceDetail.Place;
                            Type = raceDetail.Type;
                            Data = raceDetail.Date;
                            Distance = raceDetail.Distance;
                            // Reset before checking coordinates so a race without both latitude
                            // and longitude never shows the directions option.
                            ComoLlegarExist = false;

                            if (!String.IsNullOrEmpty(raceDetail.Latitude) && !String.IsNullOrEmpty(raceDetail.Longitude))
                            {
                                Latitude = raceDetail.Latitude;
                                Longitude = raceDetail.Longitude;
                                ComoLlegarExist = true;
                            }

                            // Optional fields are only assigned when present, which keeps the
                            // previous value and skips the change notification when they are
                            // empty.
                            if (!String.IsNullOrEmpty(raceDetail.Editions))
                            {
                                Editions = raceDetail.Editions;
                            }
                            if (!String.IsNullOrEmpty(raceDetail.Time))
                            {
                                Time = raceDetail.Time;
                            }
                            if (!String.IsNullOrEmpty(raceDetail.Price))
                            {
                                Price = raceDetail.Price;
                            }
                            if (!String.IsNullOrEmpty(raceDetail.Organizer))
                            {
                                Organizer = raceDetail.Organizer;
                            }
                            if (!String.IsNullOrEmpty(raceDetail.Web))
                            {
                                Web = raceDetail.Web;
                            }

                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, including network or parse errors, shows the generic
                        // no-data message instead of propagating.
                        MostrarError(Properties.Resources.NoData);
                    }
                }
                finally
                {
                    // Cleared in finally so an exception never leaves the screen stuck in the busy
                    // state.
                    IsBusy = false;
                }



            }

        }


        /// <summary>
        /// Comando para añadir carrera a calendario
        /// </summary>
        Command _addRaceCommand;
        public Command AddRaceCommand
        {
            get
            {
                return _addRaceCommand ?? (_addRaceCommand = new Command(
                async () => await AddToSchedule()));

            }
        }

        /// <summary>
        /// Seteo del token de acceso del usuario
        /// </summary>
        private void SetToken()
        {
            _userService.SetToken(
            JalnoTo.Models.UserModel.Instance.User.AccessToken);
        }

        /// <summary>
        /// Añade la carrera  al calendario del usuario
        /// </summary>
        public async Task<Boolean> AddToSchedule()
        {
            EsconderError();
            // Stays false when the call is skipped because another operation is busy.
            var competed = false;
            if (!IsBusy)
            {
                IsBusy = true;

                // The stored access token is applied to the user service before each call that
                // needs the user's identity.
                SetToken();


                try
                {
                    var results = await _userService.AddRaceToScheduler(Id);
                    // An empty reply is the server's refusal: nothing was added.
                    competed = !String.IsNullOrEmpty(results);
                    if (!competed)
                        MostrarError(Properties.Resources.NoAddRace);
                }
                catch (Exception)
                {
                    MostrarError(Properties.Resources.NoAddRace);
                }
                finally
                {
                    IsBusy = false;
                }


            }

            return competed;
        }


        /// <summary>
        /// Comando para eliminar carrera del calendario
        /// </summary>
        Command _removeRaceCommand;
        public Command RemoveRaceCommand
        {
            get
            {
                return _removeRaceCommand ?? (_removeRaceCommand = new Command(
                async () => await RemoveToSchedule()));

            }
        }

        /// <summary>
        /// Eliminacion de la carrera del calendario del usuario
        /// </summary>
        public async Task<Boolean> RemoveToSchedule()
        {
            EsconderError();
            var competed = false;
            if (!IsBusy)
            {
                IsBusy = true;

                SetToken();


                try
                {
                    // Returns the service result; a refused removal, like a failure in the catch
                    // below, returns false after showing the error.
                    competed = await _userService.RemoveToScheduler(Id);
                    if (!competed)
                        MostrarError(Properties.Resources.NoRemovedRace);

                }
                catch (Exception)
                {
                    MostrarError(Properties.Resources.NoRemovedRace);
                    competed = false;
                }
                finally
                {
                    IsBusy = false;
                }


            }

            return competed;
        }

        /// <summary>
        /// Comando para cargar los comentarios de la carrera
        /// </summary>
        Command _commentsCommand;
        public Command CommentsCommand
        {
            get
            {
                return _commentsCommand ?? (_commentsCommand = new Command(
                async () => await CommentsTask()));

            }
        }

        /// <summary>
        /// Tarea para cargar los comentarios de la carrera
        /// </summary>
        public async Task<Boolean> CommentsTask()
        {
            try
            {
                SetToken();

                // Only the length of the returned list is used, to update the comments counter.
                var comments = await _restService.GetComments<IEnumerable<CommentModel>>(this.Id, 0);

                if (comments != null)
                {
                    CommentsCount = comments.Count();

                }

                return true;
            }
            catch (Exception)
            {
                // On failure the counter is reset to zero so the label never shows a stale count.
                CommentsCount = 0;
                return false;
            }
        }

        /// <summary>
        /// Comando para cargar las valoraciones de la carrera
        /// </summary>
        Command _valorationCommand;
        public Command ValorationCommand
        {
            get
            {
                return _valorationCommand ?? (_valorationCommand = new Command(
                async () => await ValorationTask()));

            }
        }

        /// <summary>
        /// Tarea para cargar las valoraciones de la carrera
        /// </summary>
        public async Task<Boolean> ValorationTask()
        {
            try
            {
                // A zeroed rating is set first so the screen shows zero ratings until, or unless,
                // the request succeeds.
                Valoration = new ValorationModel() { AvgValorations = 0, Persons = 0 };
                SetToken();

                var valorations = await _restService.GetValoration<ValorationModel>(this.Id);

                if (valorations != null)
                {
                    Valoration = valorations;
                    // The stars view is told to redraw only when real ratings arrived.
                    MessagingCenter.Send<string>("RaceDetailViewModel", "LoadStarsDetailRace");
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Metodo para generar el cuerpo del resultado
        /// </summary>
        public string GenerateBodyResult(string name, string data, string place, string distance, string organizer)
        {
            // Each part is appended only when not empty, so missing fields leave no dangling "at",
            // "on" or "organized by" phrase.
            string body = Properties.Resources.RaceDetailIAddToMySchedule;
            if (!String.IsNullOrEmpty(name)) { body += name; }
            if (!String.IsNullOrEmpty(place)) { body += Properties.Resources.Space + Properties.Resources.At + Properties.Resources.Space + place; }
            if (!String.IsNullOrEmpty(data)) { body += Properties.Resources.Space + Properties.Resources.On + Properties.Resources.Space + data; }
            if (!String.IsNullOrEmpty(organizer)) { body += Properties.Resources.Space + Properties.Resources.OrganizedBy + Properties.Resources.Space + organizer; }
            body += " " + Properties.Resources.SocialSharedThrough;

            return body;
        }

        public void PostOnFacebook(string url, string body)
        {
            var facebook = DependencyService.Get<IFacebookApiServices>();

            // Set busy for the whole publish; it is cleared by the message handlers below.
            IsBusy = true;

            // First we subscribe to the url post message to check the status of the 
            // publish proccess with facebook.

            MessagingCenter.Subscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished",
                (sender, args) =>
                {
                    // The handler removes itself before acting, so each subscription handles
                    // exactly one "messagePublished" result; a later publish from another attempt
                    // is not handled twice by this closure.
                    MessagingCenter.Unsubscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished");

                    // An expired token or a refused post (no Facebook session yet) retries after a
                    // sign-in: the url and body are stored in fields because SecondTryPost runs
                    // later from an event and has no other way to reach them.
                    if (args == SocialEnums.FacebookMessageStatus.TokenExpired
                        || args == SocialEnums.FacebookMessageStatus.InsufficientPermissions)
                    {
                        // Link to the body of the post.
                        shareBodyFacebook = body;

                        // Link to the page of the post.
                        shareUrlFacebook = url;

                        //Subscribe to the event to repost the link with the new token.
                        UserModel.Instance.FacebookChanged += SecondTryPost;

                        // The login is started on the main thread because this handler may be
                        // called from whatever thread published the message.
                        Device.BeginInvokeOnMainThread(() =>
                        facebook.LoginFacebook());
                    }
                    else if(args == SocialEnums.FacebookMessageStatus.PostCompleted)
                    {
                        // Is over.
                        IsBusy = false;
                    }
                    else
                    {
                        // Is over.
                        IsBusy = false;
                    }
                });

            // First attempt.
            facebook.PostOnFacebook(url, body);
        }

        /// <summary>
        /// Second try after getting the new token.
        /// </summary>
        private void SecondTryPost(object s, EventArgs a)
        {
            // Unsubscribe from the event.
            UserModel.Instance.FacebookChanged -= SecondTryPost;

            var facebook = DependencyService.Get<IFacebookApiServices>();

            // Second try.
            MessagingCenter.Subscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished",
                (sender, args) =>
                {
                    MessagingCenter.Unsubscribe<IFacebookApiServices, SocialEnums.FacebookMessageStatus>(this, "messagePublished");

                    if (args == SocialEnums.FacebookMessageStatus.TokenExpired)
                    {
                        IsBusy = false;
                    }
                    else if (args == SocialEnums.FacebookMessageStatus.PostCompleted)
                    {
                        IsBusy = false;
                    }
                    else
                    {
                        IsBusy = false;
                    }
                });

            // Uses the url and body saved by the first attempt's handler; they stay set after this
            // call and are overwritten on the next expired-token retry.
            facebook.PostOnFacebook(shareUrlFacebook, shareBodyFacebook);

            // IsBusy is cleared right after the post is started, without waiting for the
            // "messagePublished" result handled above.
            IsBusy = false;
        }

        /// <summary>
        /// Share using the native share button
        /// </summary>
        public void Share()
        {
            // Genera la url a compartir
            string shareUrl = Properties.Resources.CursaUrl + this.Id.ToString();

            // Share body
            string shareBody = GenerateBodyResult(this.Name, this.Data.ToString(), this.Place, this.Distance.ToString(), this.Organizer);

            // Share link.
            var otherShare = DependencyService.Get<IOtherShareService>();

            // A page or something
            var url = Properties.Resources.http + shareUrl;

            // Launch share dialog
            otherShare.OtherShare(Properties.Resources.Share + " " + Properties.Resources.Scheduler, shareBody, url);
        }
    }
}
