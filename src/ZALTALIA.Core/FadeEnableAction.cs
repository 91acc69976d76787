/*
 * Fades a view in or out when a trigger fires. IsEnabled switches at half opacity, and a disabled
 * view becomes invisible only after its fade reaches 0.
 */
using System;
using Xamarin.Forms;

namespace ZALTALIA.Core
{
    public class FadeEnableAction : TriggerAction<VisualElement>
    {
        public FadeEnableAction()
        {
            Length = 500;
        }

        public bool Enable { get; set; }
        public int Length { get; set; }

        /// <summary>
        /// The cast happens before the division, so Length 501 gives two 250 ms phases.
        /// </summary>
        protected override async void Invoke(VisualElement view)
        {
            if (Enable)
            {
                view.IsVisible = true;
                view.Opacity = 0;
                await view.FadeTo(0.5, (uint)Length / 2);
                view.IsEnabled = true;
                await view.FadeTo(1, (uint)Length / 2);
            }
            else
            {
                view.Opacity = 1;
                await view.FadeTo(0.5, (uint)Length / 2);
                view.IsEnabled = false;
                await view.FadeTo(0, (uint)Length / 2);
                view.IsVisible = false;
            }
        }
    }
    
}
