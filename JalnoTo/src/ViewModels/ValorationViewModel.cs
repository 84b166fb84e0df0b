/*
 * Collects a star rating for a race and sends it through the race service that DependencyService
 * provides. Running AddValorationData fills in Valoration if it is still empty and then calls
 * AddValoration. AddValoration applies the current user's access token, submits the six scores for
 * IdCursa, and broadcasts a reload message if the submission succeeds. IdCursa should be set
 * before the command runs.
 */
using System;
using System.Threading.Tasks;
using Dralelor.Core.Interfaces;
using JalnoTo.Models;
using Xamarin.Forms;

namespace JalnoTo.ViewModels
{
    public class ValorationViewModel : BaseViewModel
    {
        private readonly IRaceService _restRaceService;

        public int IdCursa { get; set; } 
        public ValorationModel Valoration { get; set; }


        /// <summary>
        /// Default of 3 stars, which is used for every criterion when no Valoration is supplied.
        /// </summary>
        private int _starTappedValue = 3;



        public ValorationViewModel()
        {
            _restRaceService = DependencyService.Get<IRaceService>();
            
        }
        public void SetToken()
        {
            _restRaceService.SetToken(UserModel.Instance.User.AccessToken);
        }


        public int StarTappedValue
        {
            get { return _starTappedValue; }
            set
            {
                _starTappedValue = value;
                OnPropertyChanged("StarTappedValue");
            }
        }


        private Command _addValorationData;
        public Command AddValorationData 
        {
            get
            {
                // Built once on first access and reused afterwards.
                // The stars the page set are kept; without them StarTappedValue gives the rating.
                return _addValorationData ?? (_addValorationData = new Command(async () =>
                {
                    // Once Valoration is set, it is reused on later runs, so changing
                    // StarTappedValue afterwards has no effect. For example, with StarTappedValue
                    // at 4 and no Valoration, all six fields become 4.
                    Valoration = Valoration ?? new ValorationModel
                    {
                        Organization = this.StarTappedValue,
                        Ambient = this.StarTappedValue,
                        Price = this.StarTappedValue,
                        Services = this.StarTappedValue,
                        Tour = this.StarTappedValue,
                        Difficulty = this.StarTappedValue

                    };

                    await AddValoration();
                }));
            }
        }


        public async Task AddValoration()
        {
            // The token is set before the try block, so a failure there is not caught here.
            SetToken();

            // Any exception from the submission is swallowed, so a failure skips the reload
            // message and reports nothing.
            try
            {
                await _restRaceService.AddValoration<ValorationModel>(IdCursa, Valoration.Organization, Valoration.Ambient, Valoration.Price, Valoration.Services, Valoration.Tour, Valoration.Difficulty);

                // The string "ReloadStarsDetailRace" tells subscribers to refresh the race's stars
                // after a successful submission.
                MessagingCenter.Send("ValorationViewModel", "ReloadStarsDetailRace");

            }
            catch (Exception)
            {
                
            }

        }


        
    }
}
