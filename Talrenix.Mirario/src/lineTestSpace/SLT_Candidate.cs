namespace TALRENIX.Mirario.lineTestSpace
{
  /// <summary>
  /// LineTest candidate commands
  /// </summary>
  public enum SLT_Candidate { VER, VERSS }
}
