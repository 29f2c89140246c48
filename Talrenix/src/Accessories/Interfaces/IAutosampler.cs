using System.Threading.Tasks;

namespace Talrenix.Accessories.Interfaces
{
    interface IAutosampler
    {
        string DeviceId { get; }
        /// <summary>
        /// Move probe to a predefined location on the autosampler [X,Y,Z,W] -> (get positions)
        /// </summary>
        /// <param name="x_mm"></param>
        /// <param name="y_mm"></param>
        /// <param name="z_mm"></param>
        /// <param name="w_mm"></param>
        /// <returns></returns>
        Task<bool> GoToSample_ABS(string x_mm, string y_mm, string z_mm, string w_mm);
        Task<bool> GoToSample_SD_ABS(string x_mm, string y_mm, string z_mm, string w_mm);
        /// <summary>
        /// Send command to Autosampler to Return to lowest bounds for all axis.
        /// </summary>
        /// <returns> void </returns>
        Task<bool> Home();
        string[] RackConfiguration { get; }
        /// <summary>
        /// Get information from device; version, model, part number, serial number .
        /// </summary>
        Task GetDeviceInfo();

        /// <summary>
        /// Gets the most recent position recorded for the autosampler.
        /// </summary>
        /// <returns></returns>
        Task<string[]> GetPos();
        Task<bool> RelativeMovement(string axis, string stepSize, bool direction);
        Task<bool> ProbeUp();
        Task<bool> ProbeUp_W();
        Task<bool> ProbeDown(string depth);
        Task<bool> ProbeDown_W(string depth);
        /// <summary>
        /// Searches for the depth at which a liquid reagent is located.
        /// </summary>
        /// <param name="maxDepth"></param>
        /// <param name="delta"></param>
        /// <returns></returns>
        Task<int> FindLiquidLevel(string maxDepth, string delta);
        Task<bool> ClearBuffer();
        Task<bool> ChangeLEDColor(int red_0_255, int green_0_255, int blue_0_255);
        Task<bool> DetectAxisHit(int axis, float minDist, float maxDist);
        Task<bool> GetSampleAvoidanceState();
        Task<bool> SetSampleAvoidanceState(bool onOff);
        Task<bool> GetSmartStirState();
        Task<bool> SetSmartStirState(bool onOff);
    }
}
