using UnityEngine.UI;

// The Image that draws its sprite as a signed distance field. Drawing is the renderer's, so this adds nothing here.
public class SdfImage : Image
{
}
