/*
 * Wraps a connected autosampler model for binding: the static Connect opens the device on a worker
 * thread and builds the ASX560 or ASX7x00 view model that matches the reported type. Read, Write
 * and TestSpeed run the blocking device calls on the thread pool. The protected On* hooks let
 * subclasses move values between the model and their own properties around those calls.
 * ChangeObserved is cleared after a read and after a successful write, and every property is then
 * re-raised so bindings refresh.
 */
using ASX_Config.Models;
using Talrenix.Mirario;
using Talrenix.WPF.Controls;
using Talrenix.WPF.Framework;
using Talrenix.WPF.MVVM;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ASX_Config.ViewModels
{
    /// <summary>
    /// Base view model for ASX 7x00 and ASX 560  view models
    /// </summary>
    public abstract class ASXViewModel : ViewModel
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public ASXViewModel(Models.ASX asx, ICommand testSpeedCommand)
        {
            Asx = asx;
            TestSpeedCommand = testSpeedCommand;
            // Runs inside the base constructor, before any subclass constructor body, so overrides
            // can rely only on Asx, TestSpeedCommand and field initializers.
            OnConnect();
        }
        /// <summary>
        /// Attempt connection to a device
        /// </summary>
        public static async Task<Result<ASXViewModel, string>> Connect(IUSBDevice info, ICommand testSpeedCommand)
        {
            // Starts as an error, and that error is kept if the device reports a type that neither
            // case handles.
            Result<ASXViewModel, string> result = "Unknown connection error";
            await Task.Run(() =>
            {
                var asxResult = Models.ASX.Connect(info);
                if (asxResult.IsError)
                {
                    result = asxResult.Error;
                    return;
                }

                // The casts expect Models.ASX.Connect to have built the model class that matches
                // Info.Type.
                switch (asxResult.Value.Info.Type)
                {
                    case ASXType.ASX560:

                        result = new ASX560((Models.ASX560)asxResult.Value, testSpeedCommand);
                        break;
                    case ASXType.ASX7x00:
                        result = new ASX7x00((Models.ASX7x00)asxResult.Value, testSpeedCommand);
                        break;
                }
            });

            return result;
        }
        /// <summary>
        /// Disconnect from the device
        /// </summary>
        public void Disconnect()
        {
            OnDisconnect();
            Asx.Disconnect();
        }
        /// <summary>
        /// Read things from the device
        /// </summary>
        public async Task<Result> Read()
        {
            Result result = false;
            await Task.Run(() =>
            {
                result = Asx.Read();
            });
            // Cleared and refreshed whether or not the read succeeded; OnRead copies model values
            // into the subclass, then the empty property name tells bindings that every property
            // changed.
            ChangeObserved = false;
            OnRead();
            OnPropertyChanged("");
            return result;
        }
        /// <summary>
        /// Write things to the device
        /// </summary>
        public async Task<Result> Write()
        {
            Result result = false;
            // OnWrite runs first so subclass edits reach the model before Asx.Write sends it.
            OnWrite();
            await Task.Run(() =>
            {
                result = Asx.Write();
            });

            // On failure ChangeObserved stays set, so MainViewModel still treats the edits as
            // unsaved.
            if (!result.IsError)
            {
                ChangeObserved = false;
            }

            OnPropertyChanged("");
            return result;
        }
        /// <summary>
        /// Command to test axis speeds
        /// </summary>
        public async Task TestSpeed()
        {
            await Task.Run(() =>
            {
                Asx.TestAxisSpeed();
            });
        }

        /// <summary>
        /// Device info
        /// </summary>
        public string Model => Asx.Info.Model;
        public ICommand TestSpeedCommand { get; }
        public string Platform => Asx.Info.Platform;
        public string Version => Asx.Info.Version;
        public string Date => Asx.Info.Date;
        public string Serial => Asx.Info.Serial;
        public int XLimit => Asx.Info.XLimit;
        public int YLimit => Asx.Info.YLimit;
        public int ZLimit => Asx.Info.ZLimit;
        public bool HasDualRinse => Asx.Info.HasDualRinse;
        public bool HasSampleAvoidance => Asx.Info.HasSampleAvoidance;

        protected Models.ASX Asx { get; set; }
        /// <summary>
        /// Pump errors are shown to the user in an Okay dialog rather than returned.
        /// </summary>
        protected void SetPump(int index, bool on)
        {
            var setPumpResult = Asx.SetPump(index, on);
            if (setPumpResult.IsError)
            {
                DialogManager.Show(this, new Dialog() { DialogStyle = DialogStyle.Okay, Content = setPumpResult.Error });
            }
        }
        protected void SetPump(bool on)
        {
            var setPumpResult = Asx.SetPump(on);
            if (setPumpResult.IsError)
            {
                DialogManager.Show(this, new Dialog() { DialogStyle = DialogStyle.Okay, Content = setPumpResult.Error });
            }
        }
        protected virtual void OnConnect() { }
        protected virtual void OnDisconnect() { }
        protected virtual void OnRead() { }
        protected virtual void OnWrite() { }
    }
}
