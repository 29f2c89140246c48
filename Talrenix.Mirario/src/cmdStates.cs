/*
 * Command lifecycle states, declared in order: queued, transmitted, completed.
 */
namespace Talrenix.Mirario
{
  public enum cmdStates { queued, transmitted, completed }
}
