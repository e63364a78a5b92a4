/*
 * Turns every space of the attached Text into U+00A0 whenever its vertices are dirtied, so line
 * wrapping cannot break there.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextNonBreakingSpace : MonoBehaviour
{
    static readonly string no_breaking_space = "\u00A0";

    void Awake()
    {
        var txt = GetComponent<Text>();
        txt.RegisterDirtyVerticesCallback(() => {
            // Setting text dirties the vertices again, and the Contains check makes that second
            // pass do nothing.
            if(txt.text.Contains(" ")) txt.text= txt.text.Replace(" ", no_breaking_space);
        });
    }
}
