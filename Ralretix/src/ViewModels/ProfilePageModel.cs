/*
 * Exposes the signed-in user's name, surname and email for binding, loaded from the local database
 * by InitializeAsync, which the caller must await after construction; until then the three
 * properties are null. Three commands either open the terms page or privacy notice through
 * Launcher, or show an alert pointing to the website for account deletion.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Ralretix.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Ralretix.ViewModels
{
    public class ProfilePageModel : BindableObject
    {
        /// <summary>
        /// Set true while a browser launch is in progress and cleared two seconds after the attempt
        /// ends.
        /// </summary>
        public bool isBusy;
        string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }
        string _surname;
        public string Surname
        {
            get => _surname;
            set
            {
                _surname = value;
                OnPropertyChanged(nameof(Surname));
            }
        }
        string _email;
        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public ICommand OpenTermCommand { get; private set; }
        public ICommand OpenPrivCommand { get; private set; }
        public ICommand OpenDeleteCommand { get; private set; }

        string terms = "https://www.boletos.example/terminosycondiciones/";
        string privacy = "https://www.boletos.example/avisodeprivacidad/";
        public ProfilePageModel()
        {
            OpenTermCommand = new Command(OpenTermUrl);
            OpenPrivCommand = new Command(OpenPrivUrl);
            OpenDeleteCommand = new Command(OpenDeleteUrl);
        }

        async void OpenDeleteUrl()
        {
            await Application.Current.MainPage.DisplayAlert("Aviso", "Si gustas elimitar tu cuenta por favor ve a nuestra pagina web", "Aceptar");
        }

        public async Task InitializeAsync()
        {
            try
            {
                // If GetProfileAsync throws, or returns null so that reading Names throws, the
                // exception is only written to the console and the three properties keep their
                // previous values.
                var infoUser = await App.Database.GetProfileAsync();
                Name = infoUser.Names;
                Surname = infoUser.Surnames;
                Email = infoUser.Email;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        async void OpenPrivUrl()
         {
            isBusy = true;
            // Only opens the URL when the platform reports it can; either way the flow continues
            // to the delay below.
            if (await Launcher.CanOpenAsync(privacy))
            {
                await Launcher.OpenAsync(privacy);
            }
            // The two-second wait runs whether or not the URL was opened, so isBusy stays true for
            // at least that long.
            await Task.Delay(2000);
            isBusy = false;
        }

        async void OpenTermUrl()
        {

            isBusy = true;

            // Same flow as OpenPrivUrl, with the terms URL.
            if (await Launcher.CanOpenAsync(terms))
            {
                await Launcher.OpenAsync(terms);
            }
            await Task.Delay(2000);
            isBusy = false;
        }
    }
}
