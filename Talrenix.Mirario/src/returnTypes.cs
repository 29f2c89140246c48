namespace Talrenix.Mirario
{
/// <summary>
/// Values run from zero in order, so inserting a member shifts every later code.
/// </summary>
public enum returnTypes
   {
   no_error,
   invalidParameter,
   X_Axis_Rng,
   Y_Axis_Rng,
   Z_Axis_Rng,
   illegal_cmd,
   internal_Err,
   movement_error,
   NO_ERR1,                // Single Axis Velocity (vel., not dist.) achieved
   NO_ERR2,                // Lead Axis limited by speeds of other 2 axes (XYZ)
   timeout,
   MAX_W_Down,
   MAX_Z_Down,
   MAX_Y_Down,
   MAX_X_Down,
   Mov_Z_Home,
   
   Home_Mov_Reqd,
   Mov_Home_Err,           // returned if request can't be fulfilled
   
   PassThru_Pend,          // external presence sensor
   NO_passthru_Pend,
   vial_in_Grip,           // presence sensor for gripper
   NO_vial_in_Grip,
   NO_ERR3,
   ChkSum_Failed,
   Min_Z_0,
   unknownAppErr,
   /// <summary>
   /// Pinned to 0x1A (26), one past unknownAppErr at 25; any member added above would collide.
   /// </summary>
   cmdRejected = 0x1A,
   
   };
}
