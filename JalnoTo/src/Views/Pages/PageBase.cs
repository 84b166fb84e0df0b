/*
 * Base for content pages that build a new T as their binding context and expose it typed, letting
 * pages pop a modal.
 */
using Xamarin.Forms;

namespace JalnoTo.Views.Pages
{
    public class PageBase<T> : ContentPage where T : new()
    {
        /// <summary>
        /// Throws if BindingContext is later replaced by a non-T object.
        /// </summary>
        protected T ViewModel => (T)BindingContext;

        protected PageBase()
        {
            BindingContext = new T();
        }

        protected PageBase(string title)
        {
            BindingContext = new T();
            Title = title;
        }

        public void CloseLogin()
        {
            Navigation.PopModalAsync();
        }
    }
}
