/*
 * Shows a Leaflet and OpenStreetMap map of the edited contract's selected address inside a
 * WebView2 control. The map is rebuilt as a complete HTML page whenever the view model reports a
 * change to ItemToEdit or HasCoordinates, or when a tab is selected. DataContextChanged moves the
 * PropertyChanged subscription from the old view model to the new one, so only the current one
 * triggers refreshes. The WebView2 core is initialized once, on the first refresh that has
 * coordinates.
 */
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using System.Windows;
using HandyControl.Controls;
using AlteRo.ERP.UI.Desktop.ViewModels;

namespace AlteRo.ERP.UI.Desktop.Views
{
    public partial class ContractEditView : HandyControl.Controls.Window
    {
        /// <summary>
        /// Set after the first successful EnsureCoreWebView2Async, so initialization is awaited
        /// only once.
        /// </summary>
        private bool _isMapInitialized;

        public ContractEditView()
        {
            InitializeComponent();
            this.DataContextChanged += ContractEditView_DataContextChanged;
        }

        private void ContractEditView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing the previous view model stops it from refreshing this view after it
            // has been replaced.
            if (e.OldValue is ContractEditViewModel oldVm)
            {
                oldVm.PropertyChanged -= Vm_PropertyChanged;
            }

            if (e.NewValue is ContractEditViewModel newVm)
            {
                newVm.PropertyChanged += Vm_PropertyChanged;
            }
        }

        private void Vm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ContractEditViewModel.ItemToEdit) ||
                e.PropertyName == nameof(ContractEditViewModel.HasCoordinates))
            {
                // Queued on the dispatcher because the WebView2 control may only be used from the
                // UI thread.
                _ = this.Dispatcher.InvokeAsync(async () =>
                {
                    await RefreshMapAsync();
                });
            }
        }

        private async void TabItem_Selected(object sender, RoutedEventArgs e)
        {
            await RefreshMapAsync();
        }

        private async Task RefreshMapAsync()
        {
            // Without an address the method returns early, and whatever map was shown before stays
            // on screen.
            if (this.DataContext is not ContractEditViewModel vm || vm.ItemToEdit == null || vm.ItemToEdit.SelectedAddress == null)
            {
                return;
            }

            var addr = vm.ItemToEdit.SelectedAddress;
            double? lat = addr.Latitude;
            double? lng = addr.Longitude;

            // Both coordinates are needed. An address with only one of them shows no new map.
            if (lat == null || lng == null)
            {
                return;
            }

            try
            {
                if (!_isMapInitialized)
                {
                    await MapWebView.EnsureCoreWebView2Async();
                    _isMapInitialized = true;
                }

                // Invariant formatting is needed because, in French culture, 48.85 would print as
                // "48,85", and setView([48,85, 2,35]) would then pass four numbers to JavaScript.
                var latStr = lat.Value.ToString(CultureInfo.InvariantCulture);
                var lngStr = lng.Value.ToString(CultureInfo.InvariantCulture);
                var popupTitle = ToPopupText(vm.ItemToEdit.Caption ?? "Contrat");
                var popupAddr = ToPopupText($"{addr.Address1} {addr.ZipCode} {addr.City}");

                // Doubled braces are literal braces in the interpolated string. The popup text is
                // inserted inside a single-quoted JavaScript string, which is why it goes through
                // ToPopupText first.
                var html = $@"
<!DOCTYPE html>
<html>
<head>
    <meta charset='utf-8' />
    <meta name='viewport' content='width=device-width, initial-scale=1.0'>
    <link rel='stylesheet' href='https://unpkg.com/leaflet@1.9.4/dist/leaflet.css'/>
    <script src='https://unpkg.com/leaflet@1.9.4/dist/leaflet.js'></script>
    <style>
        html, body, #map {{ height: 100%; margin: 0; padding: 0; }}
    </style>
</head>
<body>
    <div id='map'></div>
    <script>
        var map = L.map('map').setView([{latStr}, {lngStr}], 15);
        L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png', {{
            attribution: '© OpenStreetMap contributors'
        }}).addTo(map);
        
        var mainIcon = L.icon({{
            iconUrl: 'https://raw.githubusercontent.com/pointhi/leaflet-color-markers/master/img/marker-icon-2x-green.png',
            shadowUrl: 'https://cdnjs.cloudflare.com/ajax/libs/leaflet/1.9.4/images/marker-shadow.png',
            iconSize: [25, 41],
            iconAnchor: [12, 41],
            popupAnchor: [1, -34],
            shadowSize: [41, 41]
        }});
        L.marker([{latStr}, {lngStr}], {{icon: mainIcon}}).addTo(map)
            .bindPopup('<b>{popupTitle}</b><br/>{popupAddr}')
            .openPopup();
    </script>
</body>
</html>";

                // Replaces the whole page on every refresh, so the map and marker are recreated
                // each time.
                MapWebView.NavigateToString(html);
            }
            catch (Exception)
            {
                // Silently fail for map display issues
            }
        }

        private static string ToPopupText(string text)
        {
            return JavaScriptEncoder.Default.Encode(WebUtility.HtmlEncode(text) ?? string.Empty);
        }
    }
}
