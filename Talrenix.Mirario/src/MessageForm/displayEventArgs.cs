namespace Talrenix.Mirario.MessageForm
{
/// <summary>
/// argumentCount equals the number of argument slots while it stays last.
/// </summary>
public enum displayEventArgs    // every occurance of these numerals must correspond to the formatApi
   {
   textLineMayContainEmbeddedSlashes,
   MessageFormCaptionMayBeNullOrEmpty,
   time_IN_SECONDS,
   
   argumentCount,
   };
}
