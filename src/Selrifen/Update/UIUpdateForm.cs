using UnityEngine;

namespace Selrifen.Update
{
    /// <summary>The update form's component, put on the form that UpdateCenter brings up.</summary>
    public class UIUpdateForm : MonoBehaviour
    {
    }
}
