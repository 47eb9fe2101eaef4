/*
 * Shows a ticket that TicketPageModel draws on a SkiaSharp canvas, with a bottom sheet that can be
 * dragged and that snaps to set fractions of the page height. The view model drives the page
 * through a redraw event and three MessagingCenter messages that open, close or show the sheet.
 * Pan gestures and entry focus move the sheet directly, each with an animated TranslateTo on its Y
 * translation. Screen brightness goes to full while the page shows and is put back when it leaves.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralretix.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Ralretix.Services;

namespace Ralretix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketPage : ContentPage
    {
        
        TicketPageModel viewModel;
        /// <summary>
        /// y is the sheet's resting translation after its last snap or programmatic move, and each
        /// new drag starts from it; negative values lift the sheet.
        /// </summary>
        private double x, y;
        private float _originalBrightness;

        public TicketPage()
        {
            InitializeComponent();

            viewModel = new TicketPageModel();
            BindingContext = viewModel;

            // The canvas repaints only when the view model asks, and OnPaint does the drawing.
            viewModel.RequestInvalidateSurface += () =>
            {
                canvasView.InvalidateSurface();
            };

            // The message's double is the fraction of page height to open the sheet to.
            MessagingCenter.Subscribe<TicketPageModel, double>(this, "OpenTranslateBottomSheet", (sender, arg) =>
            {
                openBottomSheet(arg);
            });

            MessagingCenter.Subscribe<TicketPageModel, double>(this, "CloseTranslateBottomSheet", (sender, arg) =>
            {
                dismissBottomSheet();
            });

            MessagingCenter.Subscribe<TicketPageModel, bool>(this, "ShowTranslateBottomSheet", (sender, arg) =>
            {
                bottomSheet.IsVisible = arg;
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Read before raising it so that OnDisappearing can restore the level in
            // _originalBrightness.
            _originalBrightness = DependencyService.Get<IBrightnessService>().GetBrightness();
            DependencyService.Get<IBrightnessService>().SetBrightness(1.0f);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DependencyService.Get<IBrightnessService>().SetBrightness(_originalBrightness);
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            viewModel.OnPaint(e);
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    // While dragging, the sheet stays between 0 and -0.75 of the height: with
                    // Height 800, y -400 and TotalY -500, the -900 is clamped to -600.
                    var newYxp = Math.Max(Math.Min(0, y + e.TotalY), -Math.Abs(Height * 0.25 - Height));
                    bottomSheet.TranslateTo(bottomSheet.X, newYxp, 20, null);

                    break;
                case GestureStatus.Completed:

                    //Store the translation applied during the pan
                    y = bottomSheet.TranslationY;

                    // Math.Min(0, -1000) is -1000, so the snap target is the nearest lock state,
                    // negated and never above 1000 units.
                    double newY = Math.Max(Math.Min(0, -1000), -Math.Abs(getClosestLockState(e.TotalY + y)));

                    if (isSwipeUp(e))
                        bottomSheet.TranslateTo(bottomSheet.X, newY, 250, Easing.SpringIn);
                    else
                        bottomSheet.TranslateTo(bottomSheet.X, newY, 250, Easing.SpringOut);

                    // The snap has only begun, so the next pan starts from where it ends.
                    y = newY;

                    // A snap to 0 is the closed position, so the sheet is also hidden until
                    // ShowTranslateBottomSheet shows it again.
                    if (newY == 0)
                        bottomSheet.IsVisible = false;

                    break;
            }
        }

        public bool isSwipeUp(PanUpdatedEventArgs e)
        {
            if (e.TotalY < 0)
                return true;

            return false;
        }

        /// <summary>
        /// Snaps to the nearest of 0, 0.5 or 0.85 of the height, and ties keep the lower one: with
        /// Height 800 and TranslationY -300, the proportion 0.375 is nearest 0.5, which gives 400.
        /// </summary>
        public double getClosestLockState(double TranslationY)
        {
            double[] values = { 0, .50, .85 };
            double closestPercentage;

            //Hight proportion from TranslationY
            double proportion = (Math.Abs(TranslationY) / Height);
            double min = 10000.0;
            int minIndex = 0;

            for (int i = 0; i < values.Length; i++)
            {
                double diff = Math.Abs(values[i] - proportion);

                if (diff < min)
                {
                    min = diff;
                    minIndex = i;
                }
            }

            closestPercentage = values[minIndex];
            return getProportionCoordinate(closestPercentage);
        }

        public double getProportionCoordinate(double proportion)
        {
            return proportion * Height;
        }

        private void dismissBottomSheet()
        {
            // Fraction 0 returns the sheet to translation 0 but leaves it visible.
            double newY = Math.Max(Math.Min(0, -1000), -Math.Abs(getProportionCoordinate(0)));
            bottomSheet.TranslateTo(bottomSheet.X, newY, 450, Easing.SpringOut);

            y = newY;
        }

        private void openBottomSheet(double proportion)
        {
            double newY = Math.Max(Math.Min(0, -1000), -Math.Abs(getProportionCoordinate(proportion)));
            bottomSheet.TranslateTo(bottomSheet.X, newY, 150, Easing.SpringIn);

            y = newY;
        }

        void OnEntryFocused(System.Object sender, FocusEventArgs e)
        {
            // Focusing the entry raises the sheet to the 0.85 lock state.
            double newY = Math.Max(Math.Min(0, -1000), -Math.Abs(getProportionCoordinate(.85)));
            bottomSheet.TranslateTo(bottomSheet.X, newY, 150, Easing.SpringIn);

            y = newY;
        }
    }
}
