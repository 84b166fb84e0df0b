/*
 * Value converters for Xamarin.Forms bindings that turn bound values into display text, web
 * addresses or per-platform image file names, alongside helpers that merge race, result and runner
 * lists from a server into local ones, a list view that raises a paging event, and a picker bound
 * to a list of objects. The converters are independent of each other. Disjoin picks the server
 * items whose key has no match in the local list, and MergeByDate inserts server races into an
 * already date-ordered local collection. ListPicker keeps its string Items in step with
 * ItemsSource, so a picker index is also an index into ItemsSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using JalnoTo.Models;
using Xamarin.Forms;
using JalnoTo.Properties;

namespace JalnoTo.Helpers
{
    /// <summary>
    /// Turns a bar-separated value into a comma-separated list, e.g. "a|b" becomes "a, b". Both
    /// directions do the same replacement, and a null value throws from ToString.
    /// </summary>
    public class ReplaceBar : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().Replace("|", ", ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().Replace("|", ", ");
        }
    }

    public class WebConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var title = "";
                if (value != null)
                    title = value.ToString();
                if (!String.IsNullOrWhiteSpace(title))
                    if ((!title.StartsWith("http://", StringComparison.Ordinal)) &&
                        (!title.StartsWith("https://", StringComparison.Ordinal)))
                        title = "http://" + title;
                return title;
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Applies the same prefixing as Convert, so text written back from a view also gets a
        /// scheme.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var title = "";
                if (value != null)
                    title = value.ToString();
                if (!String.IsNullOrWhiteSpace(title))
                    if ((!title.StartsWith("http://", StringComparison.Ordinal)) &&
                        (!title.StartsWith("https://", StringComparison.Ordinal)))
                        title = "http://" + title;
                return title;
            }
            catch (Exception e)
            {
                return "";
            }
        }
    }

    public class ImageNotificationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Maps a count to a number image. 0 to 6 each have their own file, and any other
            // integer, negatives and values above 6 alike, gets the "nine" image. Null counts as
            // 0, and text that int.Parse rejects is caught and gives "". All three platforms get
            // the same name.
            try
            {
                var info = "0";
                if (value != null)
                    info = value.ToString();
                switch (int.Parse(info))
                {
                    case 0:
                        return Device.OnPlatform("Number-zero.png", "Number-zero.png", "Number-zero.png");
                    case 1:
                        return Device.OnPlatform("Number-one.png", "Number-one.png", "Number-one.png");
                    case 2:
                        return Device.OnPlatform("Number-two.png", "Number-two.png", "Number-two.png");
                    case 3:
                        return Device.OnPlatform("Number-three.png", "Number-three.png", "Number-three.png");
                    case 4:
                        return Device.OnPlatform("Number-four.png", "Number-four.png", "Number-four.png");
                    case 5:
                        return Device.OnPlatform("Number-five.png", "Number-five.png", "Number-five.png");
                    case 6:
                        return Device.OnPlatform("Number-six.png", "Number-six.png", "Number-six.png");
                    default:
                        return Device.OnPlatform("Number-nine.png", "Number-nine.png", "Number-nine.png");
                }
            }
            catch (Exception e)
            {
                return "";
            }
        }

        /// <summary>
        /// Instead of reversing Convert, this returns an embedded resource image whose name is
        /// built from the value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromResource(string.Format("JalnoTo.Resources.icon-tipus-{0}.png", value));
        }
    }

    public class TypeCompleteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            // This cast is outside the try, so a non-string value throws to the caller. Only
            // exceptions from the Data.Type lookup are turned into "".
            var type = (string) value;
            try
            {
                return Data.Type[type];
            }
            catch (Exception e)
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }

    public class StringConverter : IValueConverter
    {
        /// <summary>
        /// parameter is the maximum length, and a missing or non-numeric parameter keeps the whole
        /// text. Example: size 5 and "Marathon" give "Marat...".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var info = "";
            if (value != null)
                info = value.ToString();
            int size;
            // A negative size makes Substring throw. A shortened result is size + 3 characters
            // long.
            if (!int.TryParse(parameter?.ToString(), out size)) return info;
            if (info.Length <= size) return info;
            return info.Substring(0, size) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }

    public class StringConverterTabletPhone : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cut-off length is 18 on iOS and Android and 22 on Windows. Only phones are
            // shortened: on Android a 20-character text keeps its first 16 characters and gets
            // Resources.SPoints appended. Text of exactly 18 characters is cut too. On other
            // idioms the original object is returned, not its string.
            var sizeString = Device.OnPlatform(18, 18, 22);
            if (value == null || String.IsNullOrEmpty(value.ToString()))
                return "";
            if (Device.Idiom==TargetIdiom.Phone && value.ToString().Length >= sizeString)
            {
                return value.ToString().Substring(0, sizeString - 2) + Resources.SPoints;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }

    public class ValorationTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives the label followed by "()", because string concatenation treats
            // null as empty. ConvertBack builds the same text.
            return Resources.RaceDetailValoration + " (" + value + ")";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Resources.RaceDetailValoration + " (" + value + ")";
        }
    }

    public class RunnerResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Lower-cases using the current culture. On phones, text of 25 or more characters
            // keeps 22 characters plus Resources.SPoints.
            if (value == null || String.IsNullOrEmpty(value.ToString()))
                return "";
            if (Device.Idiom==TargetIdiom.Phone && value.ToString().Length >= 25)
            {
                return value.ToString().ToLower().Substring(0, 22) + Resources.SPoints;
            }
            return value.ToString().ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This uses a threshold of 28 on every idiom, and returns the value unchanged below
            // it.
            if (value.ToString().Length >= 28)
            {
                return value.ToString().ToLower().Substring(0, 22) + Resources.SPoints;
            }
            return value;
        }
    }

    public class CustomBanner : View
    {
    }

    /// <summary>
    /// Pagin lets a caller request the next page. Subscribers to LoadData receive null EventArgs.
    /// </summary>
    public class CustomListView : ListView
    {
        public event EventHandler LoadData;

        public void Pagin()
        {
            OnLoadData(null);
        }

        public virtual void OnLoadData(EventArgs e)
        {
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave it null.
            var handler = LoadData;
            if (handler != null) handler(this, e);
        }
    }

    public class IconRacesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value gives "icon_tipus_.png". On UWP the file is looked up under the
            // Resources folder.
            var ios = "icon_tipus_" + value + ".png";
            var and = "icon_tipus_" + value + ".png";
            var uwp = "Resources/icon_tipus_" + value + ".png";
            return Device.OnPlatform(ios, and, uwp);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromResource(string.Format("JalnoTo.Resources.icon-tipus-{0}.png", value));
        }
    }

    public class IconNotifications : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var ret="";
            // Compares the value's text with the name of NotificationType.Friend. Friend gets the
            // account icon and anything else gets the calendar icon. A null value throws.
            if (value.ToString()==NotificationType.Friend.ToString())
            {
                var ios = "cuenta_usuario_on.png";
                var and = "cuenta_on.png";
                var uwp = "Resources/cuenta_on.png";
                ret= Device.OnPlatform(ios, and, uwp);
            }
            else
            {
                var ios = "calendar_on.png";
                var and = "calendario_on.png";
                var uwp = "Resources/calendario_on.png";
                ret= Device.OnPlatform(ios, and, uwp);
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Identical to Convert, so writing back maps the value to an icon name again.
            var ret = "";
            if (value.ToString() == NotificationType.Friend.ToString())
            {
                var ios = "cuenta_usuario_on.png";
                var and = "cuenta_on.png";
                var uwp = "Resources/cuenta_on.png";
                ret = Device.OnPlatform(ios, and, uwp);
            }
            else
            {
                var ios = "calendar_on.png";
                var and = "calendario_on.png";
                var uwp = "Resources/calendario_on.png";
                ret = Device.OnPlatform(ios, and, uwp);
            }
            return ret;
        }
    }

    public class ListComparerUtils
    {
        /// <summary>
        /// Returns the server races whose Id has no match in local, in server order. The local list
        /// is searched once per server item. Duplicates within server are all kept when their Id is
        /// absent locally.
        /// </summary>
        public static IEnumerable<RaceModel> Disjoin(IEnumerable<RaceModel> local, IEnumerable<RaceModel> server)
        {
            var ret = new List<RaceModel>();
            foreach (var elm in server)
            {
                if (local.Where(x => x.Id == elm.Id).ToList().Count == 0)
                    ret.Add(elm);
            }
            return ret;
        }

        /// <summary>
        /// Inserts server races into local in place, each one before the first local race with a
        /// later date, or at the end when none is later. Example: local dates 1, 5, 9 and server
        /// 7, 3, 12 give 1, 3, 5, 7, 9, 12.
        /// </summary>
        public static void MergeByDate(ref ObservableCollection<RaceModel> local, IEnumerable<RaceModel> server)
        {
            // Sorting server first means each race can only belong at or after the previous one's
            // position, which lets lastPos move forward only. local must already be in date order
            // for the result to stay sorted.
            server = server.OrderBy(x => x.Date).ToList();
            // lastPos is where the previous server race went. With local 1, 5, 9 and server 3, 7,
            // 12: 3 is inserted at 1, the scan for 7 starts at 1 and inserts at 3, and 12 finds
            // nothing later and is appended.
            var lastPos = 0;
            foreach (var serverElem in server)
            {
                var inserted = false;
                // inserted stops the scan after the first insert, so each server race is added at most
                // once. A race with the same date as a local one goes after it.
                for (var i = lastPos; i < local.Count() && !inserted; i++)
                {
                    if (serverElem.Date < local.ElementAt(i).Date)
                    {
                        local.Insert(i, serverElem);
                        lastPos = i;
                        inserted = true;
                    }
                }
                // An appended race does not move lastPos, which is harmless because later server
                // races are never earlier.
                if (!inserted) local.Add(serverElem);
            }
        }

        /// <summary>
        /// Results are matched by ClasificationId rather than Id. The rest follows the race
        /// overload.
        /// </summary>
        public static IEnumerable<ResultModel> Disjoin(IEnumerable<ResultModel> local, IEnumerable<ResultModel> server)
        {
            var ret = new List<ResultModel>();
            foreach (var elm in server)
            {
                if (local.Where(x => x.ClasificationId == elm.ClasificationId).ToList().Count == 0)
                    ret.Add(elm);
            }

            return ret;
        }

        public static IEnumerable<RunnerModel> Disjoin(IEnumerable<RunnerModel> local, IEnumerable<RunnerModel> server)
        {
            var ret = new List<RunnerModel>();
            foreach (var elm in server)
            {
                if (local.Where(x => x.Id == elm.Id).ToList().Count == 0)
                    ret.Add(elm);
            }
            return ret;
        }
    }

    /// <summary>
    /// A Picker whose Items are the string forms of the ItemsSource entries. Selection is kept in
    /// sync in both directions through SelectedIndex and SelectedItem.
    /// </summary>
    public class ListPicker : Picker
    {
        /// <summary>
        /// The converter is read only when ItemsSource changes, so setting Converter later does not
        /// relabel items already shown.
        /// </summary>
        public static BindableProperty ConverterProperty = BindableProperty.Create<ListPicker, IValueConverter>(
            o => o.Converter, null, BindingMode.TwoWay);

        /// <summary>
        /// Declared as IEnumerable, but the getter casts to IList and selection indexes into it, so
        /// the source must be an IList.
        /// </summary>
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create<ListPicker, IEnumerable>(o => o.ItemsSource, null, BindingMode.OneWay, null,
                OnItemsSourceChanged);

        public static BindableProperty SelectedItemProperty = BindableProperty.Create<ListPicker, object>(
            o => o.SelectedItem, null, BindingMode.TwoWay, null, OnSelectedItemChanged);

        public ListPicker()
        {
            // Without this handler, choosing an entry in the picker would never update
            // SelectedItem.
            SelectedIndexChanged += OnSelectedIndexChanged;
        }

        public IValueConverter Converter
        {
            get { return (IValueConverter) GetValue(ConverterProperty); }
            set { SetValue(ConverterProperty, value); }
        }

        public IList ItemsSource
        {
            get { return (IList) GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable oldvalue, IEnumerable newvalue)
        {
            try
            {
                var view = (ListPicker) bindable;
                // Items is cleared before the null check, so a null source empties the picker. Any
                // exception while adding is swallowed and keeps only the items added before it.
                view.Items.Clear();
                if (newvalue == null) return;
                foreach (var item in newvalue)
                    view.Items.Add(view.Convert(item, view.Converter));
            }
            catch
            {
            }
        }

        private string Convert(object input, IValueConverter converter)
        {
            // The converter must return a string or the cast throws. Without a converter, a null
            // item throws from ToString.
            if (converter != null)
                return (string) converter.Convert(input, typeof (string), null,
                    System.Globalization.CultureInfo.CurrentUICulture);
            return input.ToString();
        }

        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // -1 (nothing selected) and any index past Items clear SelectedItem.
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
            {
                SelectedItem = null;
            }
            else
            {
                // This relies on Items and ItemsSource having the same order and count, which
                // OnItemsSourceChanged keeps.
                SelectedItem = ItemsSource[SelectedIndex];
            }
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var view = (ListPicker) bindable;
            // A null item leaves the picker index unchanged. An item missing from ItemsSource
            // gives IndexOf -1, which clears the selection through OnSelectedIndexChanged.
            if (newvalue != null)
            {
                view.SelectedIndex = view.ItemsSource.IndexOf(newvalue);
            }
        }
    }
}
