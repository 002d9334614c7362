/*
 * Draws the bound EntityEditViewModel's geolocated addresses as coloured markers on a Leaflet map
 * hosted in a WebView2 control. DataContextChanged moves the PropertyChanged subscription to
 * whichever view model is bound. Changes to Addresses or ItemToEdit, or selecting the tab, call
 * RefreshMapAsync. That method builds a complete HTML page as a string and loads it with
 * NavigateToString. The WebView2 core is initialized on the first refresh that reaches it, and the
 * _isMapInitialized flag keeps later refreshes from initializing it again.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using AlteRo.ERP.UI.Desktop.ViewModels;
using AlteRo.ERP.UI.Shared.Model.ToEdit;

namespace AlteRo.ERP.UI.Desktop.Views;

public partial class EntityEditView : HandyControl.Controls.Window
{
    /// <summary>
    /// Set only after EnsureCoreWebView2Async completes, so a failed initialization is retried on
    /// the next refresh.
    /// </summary>
    private bool _isMapInitialized = false;

    public EntityEditView()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing the replaced view model stops its property changes from redrawing this
        // window's map.
        if (e.OldValue is EntityEditViewModel oldVm)
        {
            oldVm.PropertyChanged -= Vm_PropertyChanged;
        }

        if (e.NewValue is EntityEditViewModel newVm)
        {
            newVm.PropertyChanged += Vm_PropertyChanged;
        }
    }

    private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Refresh map when the Addresses collection changes or when a new ItemToEdit is loaded
        if (e.PropertyName == nameof(EntityEditViewModel.Addresses) || e.PropertyName == nameof(EntityEditViewModel.ItemToEdit))
        {
            // Queues the refresh on the window's dispatcher instead of running it inside the
            // PropertyChanged notification.
            Dispatcher.InvokeAsync(async () => await RefreshMapAsync());
        }
    }

    /// <summary>
    /// An async void handler is acceptable here because RefreshMapAsync catches its own exceptions.
    /// </summary>
    private async void TabItem_Selected(object sender, RoutedEventArgs e)
    {
        await RefreshMapAsync();
    }

    private async Task RefreshMapAsync()
    {
        // Returns without touching the map when there is no view model, or when Addresses is null
        // or empty, so the previous page stays displayed.
        if (DataContext is not EntityEditViewModel vm || vm.Addresses == null || vm.Addresses.Count == 0)
            return;

        // Only addresses with both coordinates become markers. For example, with three addresses
        // and one missing Longitude, two markers are drawn.
        var coordAddresses = vm.Addresses.Where(a => a.Latitude.HasValue && a.Longitude.HasValue).ToList();
        if (coordAddresses.Count == 0)
            return;

        try
        {
            if (!_isMapInitialized)
            {
                await MapWebView.EnsureCoreWebView2Async();
                _isMapInitialized = true;
            }

            var jsMarkers = new StringBuilder();
            // These hold the first address's coordinates, not an average, and become the initial
            // setView center.
            double? avgLat = null;
            double? avgLon = null;

            foreach (var addr in coordAddresses)
            {
                // InvariantCulture forces a '.' decimal separator. Under a French culture, 48.85
                // would format as "48,85" and break the JavaScript array literal.
                var latStr = addr.Latitude!.Value.ToString(CultureInfo.InvariantCulture);
                var lonStr = addr.Longitude!.Value.ToString(CultureInfo.InvariantCulture);

                if (!avgLat.HasValue)
                {
                    avgLat = addr.Latitude;
                    avgLon = addr.Longitude;
                }

                string title;
                // EbpTypeId 1 gives "Facturation" with a red icon, 2 gives "Livraison" with a blue
                // icon, and any other value gives "Générale" with a green icon.
                switch (addr.EbpTypeId)
                {
                    case 1: title = "Facturation"; break;
                    case 2: title = "Livraison"; break;
                    default: title = "Générale"; break;
                }

                // The text is HTML-encoded for the popup, then backslashes and quotes are escaped
                // because it is placed in a single-quoted JavaScript string. Backslashes are
                // escaped first so the backslashes added for quotes are not doubled.
                var address = WebUtility.HtmlEncode($"{addr.Address1} {addr.ZipCode} {addr.City}").Replace("\\", "\\\\").Replace("'", "\\'");
                var popupContent = $"<b>{title}</b><br/>{address}";

                string colorName;
                switch (addr.EbpTypeId)
                {
                    case 1: colorName = "red"; break;
                    case 2: colorName = "blue"; break;
                    default: colorName = "green"; break;
                }

                // Suffixing identifiers with addr.Id keeps each marker's JavaScript variables
                // distinct. Each position is pushed to markers so the page can fit the view
                // afterward.
                jsMarkers.AppendLine($@"
                        var icon_{addr.Id} = L.icon({{
                            iconUrl: 'https://raw.githubusercontent.com/pointhi/leaflet-color-markers/master/img/marker-icon-2x-{colorName}.png',
                            shadowUrl: 'https://cdnjs.cloudflare.com/ajax/libs/leaflet/1.9.4/images/marker-shadow.png',
                            iconSize: [25, 41],
                            iconAnchor: [12, 41],
                            popupAnchor: [1, -34],
                            shadowSize: [41, 41]
                        }});
                        var marker_{addr.Id} = L.marker([{latStr}, {lonStr}], {{icon: icon_{addr.Id}}}).addTo(map)
                            .bindPopup('{popupContent}');
                        markers.push(marker_{addr.Id}.getLatLng());
                    ");
            }

            if (!avgLat.HasValue || !avgLon.HasValue)
                return;

            var centerLat = avgLat.Value.ToString(CultureInfo.InvariantCulture);
            var centerLon = avgLon.Value.ToString(CultureInfo.InvariantCulture);

            // Braces are doubled to survive string interpolation. The page first centers at zoom
            // 13, then fits all markers with 50px padding when there is more than one, or zooms to
            // 15 on a single marker.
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
        var map = L.map('map').setView([{centerLat}, {centerLon}], 13);
        L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png', {{
            attribution: '© OpenStreetMap contributors'
        }}).addTo(map);
        
        var markers = [];
        
        {jsMarkers.ToString()}
        
        if (markers.length > 1) {{
            var bounds = L.latLngBounds(markers);
            map.fitBounds(bounds, {{ padding: [50, 50] }});
        }} else if (markers.length === 1) {{
            map.setView(markers[0], 15);
        }}
    </script>
</body>
</html>";

            // Each refresh replaces the whole page, so markers are rebuilt from scratch rather
            // than updated.
            MapWebView.NavigateToString(html);
        }
        catch (Exception)
        {
            // WebView2 errors are ignored
        }
    }
}
