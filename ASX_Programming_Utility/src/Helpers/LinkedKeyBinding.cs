/*
 * Forwards a key gesture to another command source. The constructor installs a relay command whose
 * execute runs the Target's command with the Target's parameter. Its can-execute returns false
 * while the Target is a disabled UIElement, and otherwise asks the Target's command. Setting
 * Target also copies the Target's CommandTarget into this binding.
 */
using Talrenix.WPF.MVVM;
using System.Windows;
using System.Windows.Input;

namespace ASX_Programming_Utility.Helpers
{
    public class LinkedKeyBinding : KeyBinding
    {
        public static DependencyProperty TargetProperty = DependencyProperty.Register("Target", typeof(ICommandSource), typeof(LinkedKeyBinding), new PropertyMetadata(null, OnTargetChanged));

        public ICommandSource Target
        {
            get { return (ICommandSource)this.GetValue(TargetProperty); }
            set { this.SetValue(TargetProperty, value); }
        }

        private static void OnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinkedKeyBinding kb = d as LinkedKeyBinding;
            if (kb != null)
            {
                ICommandSource target = e.NewValue as ICommandSource;
                if (target != null)
                {
                    // This copy happens only when Target itself changes, so later changes to the
                    // Target's CommandTarget are not followed.
                    kb.CommandTarget = target.CommandTarget;
                }
            }
        }

        public LinkedKeyBinding()
        {
            this.Command = new RelayCommand(() =>
            {
                this.Target.Command.Execute(this.Target.CommandParameter);
            }, () =>
            {
                // Checking IsEnabled first keeps the shortcut off while the linked control is
                // disabled, even if its command would allow it.
                var element = this.Target as UIElement;
                if (element != null && !element.IsEnabled)
                {
                    return false;
                }

                return this.Target.Command.CanExecute(this.Target.CommandParameter);
            });
        }
    }
}
