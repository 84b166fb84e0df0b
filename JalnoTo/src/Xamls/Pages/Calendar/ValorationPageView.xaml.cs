/*
 * Rates the item whose id the page is built with: the id goes on the bound view model, and the
 * button fills the view model's rating, runs its add command and closes the page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalnoTo.Helpers;
using JalnoTo.Models;
using JalnoTo.ViewModels;

namespace JalnoTo.Xamls.Pages.Calendar
{
    public partial class ValorationPageView : ContentPage
    {
        private readonly ValorationViewModel viewModel;

        public ValorationPageView(int id)
        {
            InitializeComponent();
            viewModel = new ValorationViewModel
            {
                IdCursa = id
            };
            BindingContext = viewModel;
        }

        private void Button_OnClicked(object sender, EventArgs e)
        {
            // All six scores take the one MyStarTapped.Value.
            viewModel.Valoration = new ValorationModel
            {
                Organization = MyStarTapped.Value,
                Ambient = MyStarTapped.Value,
                Price = MyStarTapped.Value,
                Services = MyStarTapped.Value,
                Tour = MyStarTapped.Value,
                Difficulty = MyStarTapped.Value
            };
            viewModel.AddValorationData.Execute(0);
            // The first two platforms pop the stack, the third a modal page.
            Device.OnPlatform
            (() => { Navigation.PopAsync(); },
                () => { Navigation.PopAsync(); },
                () => { Navigation.PopModalAsync(); }
            );
        }
    }
}
