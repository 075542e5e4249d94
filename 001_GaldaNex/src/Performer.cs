/*
 * Finds the scene's Performer object and its named child transforms, then caches them in static
 * fields so other code can use them without searching again. Init must run and succeed first. It
 * stops at the first missing object and stores a message that GetError returns. PerformerPlay is
 * initialized only after every lookup passes. Chroma key calls are passed on to that component.
 */
using UnityEngine;

internal static class Performer
{

  /// <summary>
  /// Go may be set beforehand; Init searches by name only while it is still null.
  /// </summary>
  public static GameObject Go = null;
  public static GameObject AVProComponent = null;
  public static Transform LIVECAMERA = null;
  public static Transform IMAGE = null;
  public static Transform MOVIE = null;
  public static Transform DCK = null;
  public static Transform LiveCameraMSKController = null;
  public static Transform MovieMSKController = null;
  public static PerformerPlay Play = null;
  /// <summary>
  /// Keeps the latest failure message. It stays empty until Init fails and is not cleared by a
  /// later success.
  /// </summary>
  private static string error = "";

  public static bool Init()
  {
    if (Go == null) // フィールドが未定義だった時はここで探す
    {
      Go = GameObject.Find("Performer");
    }

    if (Go == null) // Performer が無いときは終了
    {
      Error("Could not find Performer GameObject");
      return false;
    }

    if (Go.TryGetComponent(out Play) == false) // PerformarPlay が無いときは終了
    {
      Error("Could not find PerformerPlay component in Performer GameObject");
      return false;
    }

    // Unlike Go, this is searched on every Init call, which overwrites any value set beforehand.
    AVProComponent = GameObject.Find("AVProComponent");
    if (AVProComponent == null)
    {
      Error("Could not find AVProComponent GameObject");
      return false;
    }

    LIVECAMERA = Go.transform.Find("LIVECAMERA");
    if (LIVECAMERA == null){
      Error("Could not find LIVECAMERA GameObject in Performer GameObject");
      return false;
    }

    LiveCameraMSKController = LIVECAMERA.Find("MSKController");
    if (LiveCameraMSKController == null){
      Error("Could not find MSKController GameObject in Performer LIVECAMERA GameObject");
      return false;
    }

    IMAGE = Go.transform.Find("IMAGE");
    if (IMAGE == null){
      Error("Could not find IMAGE GameObject in Performer GameObject");
      return false;
    }

    MOVIE = Go.transform.Find("MOVIE");
    if (MOVIE == null){
      Error("Could not find MOVIE GameObject in Performer GameObject");
      return false;
    }

    MovieMSKController = MOVIE.Find("MSKController");
    if (MovieMSKController == null){
      Error("Could not find MSKController GameObject in Performer MOVIE GameObject");
      return false;
    }

    DCK = Go.transform.Find("DeckardChromaKey");
    if (DCK == null){
      Error("Could not find DeckardChromaKey GameObject in Performer GameObject");
      return false;
    }

    // Reached only when every lookup above has succeeded.
    Play.Init();
    return true;
  }

  static void Error(string msg)
  {
    error = msg;
    Debug.LogError(error);
  }
  public static string GetError()
  {
    return error;
  }

  public static bool ItsMe(GameObject go)
  {
    // Requires a successful Init, since each cached transform is dereferenced directly.
    return go == IMAGE.gameObject || go == LIVECAMERA.gameObject || go == MOVIE.gameObject || go == DCK.gameObject;
  }

  public static void SwitchChromaKey()
  {
    Play.SwitchChromaKey();
  }

  public static void SetChromaKey(GaldaNex.ChromaKey chromaKey)
  {
    Play.SetChromaKey(chromaKey);
  }

  /// <summary>
  /// The longer side becomes the ratio and the other axis stays 1, e.g. 1920x1080 gives (1.78, 1,
  /// 1) and 1080x1920 gives (1, 1.78, 1). Equal sizes, or a zero divisor, give 1.
  /// </summary>
  public static Vector3 ScaleFromSize(float width, float height)
  {
    if (width > height)
    {
      float ratio = height == 0 ? 1 :  width / height;
      return new Vector3(ratio, 1, 1);
    }
    else
    {
      float ratio = width == 0 ? 1 :  height / width;
      return new Vector3(1, ratio, 1);
    }
  }

}
