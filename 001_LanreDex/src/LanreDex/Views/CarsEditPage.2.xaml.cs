/*
 * Fills three linked pickers (brand, model and year/battery capacity) from the car catalog held in
 * App.AllCarsImage, fetching it from the data manager when it is empty, and copies each choice
 * into carData. OnAppearing builds a brand-to-models dictionary, then selects either the first
 * entries or the values of existCar. Only after that does it attach the change handlers, so its
 * own selections do not fire them. A brand change rebuilds the model and year lists with their
 * handlers detached and resets both to the first entry. A busy popup covers each step and is
 * popped when the step finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BadgeView.Shared;
using Norrivio.Chargers.BackendCommon;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using LanreDex.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Console = System.Console;
using Image = Xamarin.Forms.Image;

namespace LanreDex.Views
{
    public partial class CarsEditPage : ContentPage
    {
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // PopAllPopups at the end of the method removes this popup. It is reached even when
            // the try block fails, because the catch does not rethrow.
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp(), true);

            App.ChargingSessionsUpdated += App_ChargingSessionsUpdated;
            App_ChargingSessionsUpdated();

            var assembly = typeof(CarsEditPage).GetTypeInfo().Assembly;
            var stream = assembly.GetManifestResourceStream("LanreDex.Assets.cars.json");
            using (var reader = new System.IO.StreamReader(stream))
            {
                var json = reader.ReadToEnd();
            }
            try
            {
                // The catalog is fetched only while the shared list is empty, so later appearances
                // reuse the list already stored on App.
                if (App.AllCarsImage.Count == 0)
                {
                    var json = await App.DataManager.GetCars(false);
                    App.AllCarsImage = JsonConvert.DeserializeObject<List<CarBaseInfo>>(json);


                }

                // TryAdd keeps the first entry for a repeated brand name. For example, if the
                // catalog holds two items named "Tesla", the models of the first are kept and the
                // second is only logged.
                carsDic = new Dictionary<string, CarBaseInfo.Model[]>();
                foreach (var item in App.AllCarsImage)
                {
                    var success = carsDic.TryAdd(item.Name, item.Models);
                    if(!success)
                        Console.WriteLine($"item exist :{item.Name}");
                }

                // The brand list follows the dictionary's key order. With an empty catalog,
                // SelectedItem stays null and the brand block below is skipped.
                PickerBrand.ItemsSource = carsDic.Keys.ToList();
                PickerBrand.SelectedIndex = 0;

                var curBrand = PickerBrand.SelectedItem?.ToString();

                if (curBrand != null)
                {
                    if (existCar != null)
                    {
                        curBrand = existCar.Brand;
                        PickerBrand.SelectedItem = existCar.Brand;
                    }

                    carData.Brand = curBrand;
                    ImageBrand.Source = curBrand.Replace(' ', '_').Replace('-', '_');
                    // This match ignores case, so "bmw" finds "BMW". The carsDic lookup below
                    // needs the exact key; a missing key throws KeyNotFoundException, which the
                    // catch handles.
                    var carObj = App.AllCarsImage.Find(item => item.Name.ToLower() == curBrand.ToLower());
                    ImageBrand.Source = $"https://chargers.example/Content/img/car/brand/{carObj.PictureUrl}";


                    curModelDic = carsDic[curBrand];

                    if (existCar != null)
                    {
                        var resultModels = new List<string>();
                        foreach (var model in curModelDic)
                        {
                            resultModels.Add(model.Name);
                        }

                        PickerModel.ItemsSource = resultModels;
                        // carData.Model is read back from the picker, so it is null if
                        // existCar.Model is not in the list.
                        PickerModel.SelectedItem = existCar.Model;
                        carData.Model = PickerModel.SelectedItem?.ToString();
                        PickerYear.ItemsSource = GetYears();
                        PickerYear.SelectedItem = existCar.BatteryCapacity;
                    }
                }

                // For a new car, the first model and the first year entry become the defaults.
                // BatteryCapacity is null when the year list is empty.
                if (existCar == null)
                {
                    var resultModels = new List<string>();
                    foreach (var model in curModelDic)
                    {
                        resultModels.Add(model.Name);
                    }

                    PickerModel.ItemsSource = resultModels;
                    PickerModel.SelectedIndex = 0;
                    carData.Model = PickerModel.SelectedItem?.ToString();
                    PickerYear.ItemsSource = GetYears();
                    PickerYear.SelectedIndex = 0;
                    carData.BatteryCapacity = PickerYear.SelectedItem == null ? (double?)null : double.Parse(PickerYear.SelectedItem.ToString());

                }

                SetStaticLabels();


                if (existCar != null)
                {
                    PickerYear.SelectedItem = existCar.BatteryCapacity;
                    EntryRegNumber.Text = existCar.RegNumber;

                }

                // The handlers are attached only if every step above succeeded.
                PickerBrand.SelectedIndexChanged += PickerBrand_SelectedIndexChanged;
                PickerModel.SelectedIndexChanged += PickerModel_SelectedIndexChanged;
                PickerYear.SelectedIndexChanged += PickerYear_SelectedIndexChanged;
            }
            catch (Exception e)
            {
                // The error is reported to App Center and not rethrown. Because the method is
                // async void, no caller could observe it anyway.
                Crashes.TrackError(e);
            }

            await Navigation.PopAllPopups();

        }
        private async void PickerBrand_SelectedIndexChanged(object sender, EventArgs e)
        {
            await Navigation.PushPopupAsync(new ActivityIndicatorPopUp(), true);

            var selectedBrand = PickerBrand.SelectedItem?.ToString();

            if (selectedBrand != null)
            {
                carData.Brand = selectedBrand;

                var carObj = App.AllCarsImage.Find(item => item.Name.ToLower() == selectedBrand.ToLower());
                ImageBrand.Source = $"https://chargers.example/Content/img/car/brand/{carObj.PictureUrl}";


                // Indexing with the picker's own item always matches a key, because the picker
                // list was built from carsDic.Keys.
                curModelDic = carsDic[selectedBrand];
                LabelPickerBrand.Text = PickerBrand.SelectedItem?.ToString();
            }

            // Detaching the handler keeps the reset of the list and index below from running the
            // model handler; it is attached again once the model has been copied.
            PickerModel.SelectedIndexChanged -= PickerModel_SelectedIndexChanged;


            var resultModels = new List<string>();
            foreach (var model in curModelDic)
            {
                resultModels.Add(model.Name);
            }

            PickerModel.ItemsSource = resultModels;
            PickerModel.SelectedIndex = 0;
            carData.Model = PickerModel.SelectedItem?.ToString();

            PickerModel.SelectedIndexChanged += PickerModel_SelectedIndexChanged;

            LabelPickerModel.Text = PickerModel.SelectedItem?.ToString();
            // The year handler is detached for the same reason, so resetting to the first entry
            // does not re-enter it while BatteryCapacity is recalculated.
            PickerYear.SelectedIndexChanged -= PickerYear_SelectedIndexChanged;

            PickerYear.ItemsSource = GetYears();
            PickerYear.SelectedIndex = 0;
            // double.Parse uses the current culture, so the year items must be written in that
            // culture's number format.
            carData.BatteryCapacity = PickerYear.SelectedItem == null ? (double?)null : double.Parse(PickerYear.SelectedItem.ToString());

            PickerYear.SelectedIndexChanged += PickerYear_SelectedIndexChanged;

            LabelPickerYear.Text = PickerYear.SelectedItem?.ToString();

            await Navigation.PopAllPopups();

        }
    }
}
