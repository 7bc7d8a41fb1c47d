/*
 * Camera image effect that can blur the rendered frame and then apply chromatic aberration and a
 * vignette through a shader material. Awake creates both materials; Start pushes every serialized
 * value into the material and selects the global shader keywords. After that, each property setter
 * writes through to the material, but only once it exists. OnRenderImage optionally runs a
 * downsample-and-blur chain into cached render textures, then runs the final aberration pass.
 * DestroyBlurTemps releases those textures, and OnRenderImage reallocates them whenever the cached
 * full-size texture is missing or its size no longer matches the source.
 */
using UnityEngine;


[ExecuteInEditMode]
[RequireComponent(typeof (Camera))]
public class ChromaticAberrationWithVignetting : MonoBehaviour
{
    /// <summary>
    /// The order must match the AberrationType numeric values, because the setter and Start index
    /// this array by casting the enum to int.
    /// </summary>
    private static readonly string[] ABERRATION_TYPE_KEYWORDS  = {
        "LONGITUDINAL_HORIZONTAL", 
        "LONGITUDINAL_VERTICAL", 
        "LONGITUDINAL_RADIAL", 
        "LATERAL"
    };
    /// <summary>
    /// Index 0 is used when m_vignetting is false and index 1 when it is true.
    /// </summary>
    private static readonly  string[] VIGNETTING_KEYWORDS = {
        "VIGNETTING_OFF", 
        "VIGNETTING_ON",
    };

    [SerializeField]
    private float m_chromaticAberration = 2.0f;
    public float chromaticAberration {
        get {
            return m_chromaticAberration;
        }
        // Before Awake has created the material, or when Awake disabled the effect, only the field
        // is stored. Start later copies it into the material.
        set {
            m_chromaticAberration = value;
            if (m_material) {
                m_material.SetFloat("_ChromaticAberration", m_chromaticAberration);
            }
        }
    }

    public enum AberrationType : int {
        LONGITUDINAL_HORIZONTAL = 0,
        LONGITUDINAL_VERTICAL = 1,
        LONGITUDINAL_RADIAL = 2,
        LATERAL = 3,
    }
    [SerializeField]
    private AberrationType m_aberrationType = AberrationType.LONGITUDINAL_HORIZONTAL;
    public AberrationType aberrationType 
    {
        get {
            return m_aberrationType;
        }
        // The old keyword is disabled before the new value is stored. Shader.EnableKeyword is
        // global, so without this step the previous variant's keyword would stay on alongside the
        // new one.
        set {
            if(m_material)
            {
                Shader.DisableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
            }
            m_aberrationType = value;
            if(m_material)
            {
                Shader.EnableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
            }
        }
    }

    [SerializeField]
    private bool m_vignetting = false;
    public bool vignetting {
        get {
            return m_vignetting;
        }
        // Same disable-old, enable-new swap as aberrationType. Only one of the two vignetting
        // keywords stays enabled.
        set {
            if(m_material)
            {
                Shader.DisableKeyword(VIGNETTING_KEYWORDS[m_vignetting ? 1 : 0]);
            }
            m_vignetting = value;
            if(m_material)
            {
                Shader.EnableKeyword(VIGNETTING_KEYWORDS[m_vignetting ? 1 : 0]);
            }
        }
    }

    [SerializeField]
    private Color m_vignetteColor = Color.black;
    public Color vignetteColor {
        get {
            return m_vignetteColor;
        }
        set {
            m_vignetteColor = value;
            if (m_material) 
            {
                // The shader receives the inverted color. The default black (0,0,0,1) becomes
                // (1,1,1,0), and (1,0.56,0.56,1) becomes (0,0.44,0.44,0).
                m_material.SetColor("_VignetteColor",  Color.white - m_vignetteColor);
            }
        }
    }
    [SerializeField]
    private float m_blur = 0;
    public float blur 
    {
        get 
        {
            return m_blur;    
        }
        set
        {
            m_blur = value;
            // A negative value is clamped to zero and all blur render textures are released.
            // Because m_fullRezColor is then null, OnRenderImage recreates them on the next frame.
            if (m_blur < 0f) {
                m_blur = 0f;
                DestroyBlurTemps();
            }
            if (m_material)
            {
                m_material.SetFloat("_Blur", m_blur);    
            }
        }
    }
    [SerializeField]
    private float m_blurSpread = 1.5f;
    public float blurSpread 
    {
        get 
        {
            return m_blurSpread;    
        }
        set 
        {
            m_blurSpread = value;
            // Clamped to zero or above. It is the texel offset passed to both separable blur
            // passes.
            if (m_blurSpread < 0f) m_blurSpread = 0f;
        }
    }

    private Material m_material;
    private Material m_separableBlurMaterial;
    private RenderTexture m_fullRezColor;
    private RenderTexture m_halfRezColor;
    private RenderTexture m_quarterRezColor;
    private RenderTexture m_secondQuarterRezColor;

    void Awake() {
        // The component disables itself when image effects or render textures are unavailable. In
        // that case the materials are never created.
        if (!SystemInfo.supportsImageEffects) {
            enabled = false;
            return;
        }
        if (!SystemInfo.supportsRenderTextures) {
            enabled = false;
            return;
        }
        // Both materials use HideAndDontSave, so they are not shown in the hierarchy or saved.
        // OnDestroy has to destroy them explicitly.
        m_material = new Material (Shader.Find ("Mobile/ImageFX/Chromatic Aberration"));
        m_material.hideFlags = HideFlags.HideAndDontSave;

        m_separableBlurMaterial = new Material (Shader.Find ("Mobile/SeparableBlur"));
        m_separableBlurMaterial.hideFlags = HideFlags.HideAndDontSave;
    }

    void Start() {
        // Every keyword in each group is cleared first, then the one matching the current value is
        // enabled. Exactly one keyword per group is on, whatever was set globally before.
        for(int i = 0; i < ABERRATION_TYPE_KEYWORDS.Length; ++i)
        {
            Shader.DisableKeyword(ABERRATION_TYPE_KEYWORDS[i]);
        }
        Shader.EnableKeyword(ABERRATION_TYPE_KEYWORDS[(int)m_aberrationType]);
        m_material.SetFloat("_ChromaticAberration", m_chromaticAberration);
        
        for(int i = 0; i < VIGNETTING_KEYWORDS.Length; ++i)
        {
            Shader.DisableKeyword(VIGNETTING_KEYWORDS[i]);
        }
        Shader.EnableKeyword(VIGNETTING_KEYWORDS[m_vignetting ? 1 : 0]);
        m_material.SetColor("_VignetteColor",  Color.white - m_vignetteColor);

        m_material.SetFloat("_Blur", m_blur);
    }

    // Called by camera to apply image effect
    protected void OnRenderImage (RenderTexture source, RenderTexture destination) {
        // The half and quarter sizes use integer division. For example, 1920x1080 gives 960x540
        // and 480x270. _BlurTex is bound to the quarter texture, which ends up holding the blurred
        // image.
        if (m_fullRezColor == null || m_fullRezColor.width != source.width || m_fullRezColor.height != source.height)
        {
            m_fullRezColor = new RenderTexture(source.width, source.height, 0);
            m_halfRezColor = new RenderTexture(source.width / 2, source.height / 2, 0);
            m_quarterRezColor = new RenderTexture(source.width / 4, source.height / 4, 0);
            m_secondQuarterRezColor = new RenderTexture(source.width / 4, source.height / 4, 0);
            m_material.SetTexture("_BlurTex", m_quarterRezColor);
        }

        // The source is downsampled twice, then blurred with pass 1 horizontally into the second
        // quarter texture and vertically back into the first. The loop body runs once. Pass 0 then
        // combines the source with _BlurTex into the full-size texture, which replaces the source
        // for the final step.
        if (m_blur > 0f) {
            Graphics.Blit (source, m_halfRezColor);
            
            Graphics.Blit (m_halfRezColor, m_quarterRezColor);
            
            for (int it2 = 0; it2 < 1; it2++) {
                m_separableBlurMaterial.SetVector ("offsets", new Vector4 (m_blurSpread, 0, 0, 0));
                Graphics.Blit (m_quarterRezColor, m_secondQuarterRezColor, m_separableBlurMaterial, 1);
                m_separableBlurMaterial.SetVector ("offsets", new Vector4 (0, m_blurSpread, 0, 0));
                Graphics.Blit (m_secondQuarterRezColor, m_quarterRezColor, m_separableBlurMaterial, 1);
            }
            Graphics.Blit (source, m_fullRezColor, m_material, 0);
        
            source = m_fullRezColor;
        }

        // The final material pass runs only when aberration is nonzero or vignetting is on.
        // Otherwise the frame is copied unchanged.
        if (m_chromaticAberration != 0.0f || m_vignetting)
        {
            Graphics.Blit (source, destination, m_material, 1);
        }
        else 
        {
            Graphics.Blit (source, destination);
        }
    }

    /// <summary>
    /// Each texture is nulled after being destroyed, so the null check in OnRenderImage triggers
    /// reallocation.
    /// </summary>
    void DestroyBlurTemps() {
        if (m_fullRezColor != null) {
            DestroyImmediate (m_fullRezColor);
            m_fullRezColor = null;
        }

        if (m_halfRezColor != null) {
            DestroyImmediate (m_halfRezColor);
            m_halfRezColor = null;
        }

        if (m_quarterRezColor != null) {
            DestroyImmediate (m_quarterRezColor);
            m_quarterRezColor = null;
        }

        if (m_secondQuarterRezColor != null) {
            DestroyImmediate (m_secondQuarterRezColor);
            m_secondQuarterRezColor = null;
        }
    }

    void OnDestroy() {
        DestroyImmediate (m_material);
        m_material = null;

        DestroyBlurTemps();
    }
}
