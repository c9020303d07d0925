/*
 * Keeps one active instance that owns a 256x256 render texture. Every frame it blits causticsTex
 * through the hidden CausticsBlit shader, with blendTex bound, into that texture. It then
 * publishes the texture, waterLevel and waterBlendScale as global shader values for any material
 * that reads them, in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Caustics : MonoBehaviour
{
    public Shader causticsShader;
    public Texture2D causticsTex;
    public Texture2D blendTex;
    public RenderTexture causticsRT;
    public float waterLevel;
    public float waterBlendScale = .1f;
    /// <summary>
    /// The first instance to enable claims this slot; any later instance removes itself in
    /// OnEnable.
    /// </summary>
    private static Caustics caustics;
    private Material causticsMaterial;
    // Use this for initialization
    void Start()
    {
        OnEnable();
    }

    void OnEnable()
    {
        if (caustics == null || caustics == this)
        {
            caustics = this;
            // Drops a texture left over from an earlier enable before a new one is built.
            if (causticsRT != null)
            {
                causticsRT.Release();
                causticsRT = null;
            }
            causticsShader = Shader.Find("Hidden/CausticsBlit");
            causticsRT = new RenderTexture(256, 256, 0, RenderTextureFormat.ARGB2101010, RenderTextureReadWrite.Default);
            causticsRT.wrapMode = TextureWrapMode.Repeat;
            causticsMaterial = new Material(causticsShader);
            causticsMaterial.hideFlags = HideFlags.HideAndDontSave;
        }
        else
        {
            DestroyImmediate(this);
        }
    }

    void OnDisable()
    {
        if (causticsRT != null)
        {
            causticsRT.Release();
            causticsRT = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Stays idle until OnEnable has built both the material and the texture.
        if (causticsMaterial == null || causticsRT == null)
        {
            return;
        }
        causticsMaterial.SetTexture("_BlendTex", blendTex);
        causticsMaterial.SetTexture("_MainTex", causticsTex);
        Graphics.Blit(causticsTex, causticsRT, causticsMaterial, 0);
        Shader.SetGlobalTexture("_CausticsTex", causticsRT);
        Shader.SetGlobalFloat("_WaterLevel", waterLevel);
        Shader.SetGlobalFloat("_WaterBlendScale", waterBlendScale);
    }
}
