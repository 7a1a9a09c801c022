using UnityEngine.UI;

/// <summary>
/// An image whose colour is set on its vertices, as the results screen's title tint uses it.
/// </summary>
public class VertexImage : Image
{
}
