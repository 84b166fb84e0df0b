/*
 * Shows a rating screen for the item whose id the constructor receives; on Send it builds a
 * ValorationModel on the view model, runs AddValorationData and leaves the page. LoadControl, the
 * layout the constructor uses, has one StarTapped control whose value fills every rating category.
 * LoadControlOld builds a layout with one StarSlider per category and sends without navigating.
 * Each method replaces the page's Content, so whichever ran last is shown.
 */
using JalnoTo.Helpers;
using JalnoTo.Helpers.Styles;
using JalnoTo.Models;
using JalnoTo.ViewModels;
using JalnoTo.Views.Pages;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using ContentPage = Xamarin.Forms.ContentPage;

namespace JalnoTo.Views.Pages.Calendar
{
    public class ValorationPage : PageBase<ValorationViewModel>
    {
        #region Controls

        /// <summary>
        /// These six sliders are assigned only in LoadControlOld and stay null when only
        /// LoadControl has run.
        /// </summary>
        private StarSlider organizationStarSlider;
        private StarSlider ambientStarSlider;
        private StarSlider priceStarSlider;
        private StarSlider servicesStarSlider;
        private StarSlider tourStarSlider;
        private StarSlider difficultyStarSlider;
        /// <summary>
        /// The single star control created by LoadControl; its Value is read when Send is clicked,
        /// not when the page is built.
        /// </summary>
        private StarTapped allStarStepper;

        #endregion
        
        #region Constructor

        public ValorationPage(int Id)
        {
            Title = JalnoTo.Properties.Resources.ValorationTitlePage;
            // IdCursa is stored on the view model before the controls exist, so it is already set
            // whenever Send can run AddValorationData.
            ViewModel.IdCursa = Id;
            LoadControl();
        }

        #endregion

        #region Methods 

        public void LoadControl()
        {
            var title = new JalnoTo.Helpers.Styles.Title(JalnoTo.Properties.Resources.ValorationTitleText)
            {
                Font = Font.SystemFontOfSize(NamedSize.Large, FontAttributes.Bold)
            };

            allStarStepper = new StarTapped();
            BackgroundColor = Color.White;

            var valorationButton = new ButtonResaltado(JalnoTo.Properties.Resources.Send);
            valorationButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
            valorationButton.botonButton.Clicked += (sender, args) =>
            {
                // All six categories receive the same allStarStepper.Value, read at click time; if
                // Value is 4, then Organization, Ambient, Price, Services, Tour and Difficulty all
                // become 4.
                ViewModel.Valoration = new ValorationModel()
                {
                    Organization = allStarStepper.Value,
                    Ambient = allStarStepper.Value,
                    Price = allStarStepper.Value,
                    Services = allStarStepper.Value,
                    Tour = allStarStepper.Value,
                    Difficulty = allStarStepper.Value
                };

                // The model is assigned before the command runs so that AddValorationData works
                // with this click's ratings; 0 is passed as the command parameter.
                ViewModel.AddValorationData.Execute(0);

                // Device.OnPlatform takes the iOS, Android and Windows Phone actions in that
                // order: the first two pop the page from the navigation stack, while Windows Phone
                // pops it as a modal page.
                Device.OnPlatform(() => Navigation.PopAsync(), () => Navigation.PopAsync(), () => Navigation.PopModalAsync());
            };

            // Top padding is 30 on iOS and 10 on Android and Windows Phone; the spacing of 50
            // separates the title, the stars and the button.
            StackLayout content = new StackLayout
            {
                Children =
                {
                    title,
                    allStarStepper,
                    valorationButton
                },
                Spacing = 50,
                Padding = new Thickness(10, Device.OnPlatform(30, 10, 10), 10, 10),
                VerticalOptions =  LayoutOptions.Center
            };

            Content = content;
        }

        public void LoadControlOld()
        {
            organizationStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationOrganization);
            ambientStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationAmbient);
            priceStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationPrice);
            servicesStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationService);
            tourStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationTour);
            difficultyStarSlider = new StarSlider(JalnoTo.Properties.Resources.ValorationDifficulty);

            BackgroundColor = Color.White;

            var valorationButton = new ButtonResaltado(JalnoTo.Properties.Resources.Send);
            valorationButton.HorizontalOptions = LayoutOptions.CenterAndExpand;
            valorationButton.botonButton.Clicked += (sender, args) =>
            {
                // Each category takes its own slider's RoundedValue, so unlike LoadControl the six
                // ratings can differ.
                ViewModel.Valoration = new ValorationModel()
                {
                    Organization = organizationStarSlider.RoundedValue,
                    Ambient = ambientStarSlider.RoundedValue,
                    Price = priceStarSlider.RoundedValue,
                    Services = servicesStarSlider.RoundedValue,
                    Tour = tourStarSlider.RoundedValue,
                    Difficulty = difficultyStarSlider.RoundedValue
                };

                // No navigation follows the command here, so the page stays open after sending.
                ViewModel.AddValorationData.Execute(0);
            };

            var content = new StackLayout
            {
                Children =
                {
                    organizationStarSlider,
                    ambientStarSlider,
                    priceStarSlider,
                    servicesStarSlider,
                    tourStarSlider,
                    difficultyStarSlider,
                    valorationButton
                },
                Spacing = 0,
                Padding = new Thickness(10, Device.OnPlatform(30, 10, 10), 10, 10)
            };

            // The six sliders plus the button are wrapped in a ScrollView so the column can scroll
            // when it is taller than the screen.
            Content = new ScrollView
            {
                Content = content
            };
        }

        #endregion
    }
}
