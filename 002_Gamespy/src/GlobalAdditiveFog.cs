/*
 * Drives a fog effect for every shader through global shader keywords and properties. Start turns
 * all fog keywords off, turns on the one for the current mode, and pushes the parameters and
 * color. The property setters keep these globals in step whenever a value changes.
 */
using UnityEngine;

// Custom implementation of fog! Add this script (or instance) to the main camera
[ExecuteInEditMode]
public class GlobalAdditiveFog : MonoBehaviour
{
    // Settable Attribtues
    public enum FogType { None, Linear }
    [SerializeField] float m_Near = 0.0f;
    [SerializeField] FogType m_Type = FogType.Linear;
    [SerializeField] float m_Far = 1.0f;
    [SerializeField] float m_Density = 1.0f;
    [SerializeField] Color m_Color = Color.black;

    // Shader keywords
    private static readonly string[] FOG_TYPE_KEYWORDS = { 
        "GLOBAL_ADDITIVE_FOG_OFF", 
        "GLOBAL_ADDITIVE_FOG_ON",
    };

    // Getter/setters
    public FogType mode  {
        get { return m_Type;  }
        set { if (value!= m_Type) {
                // The old keyword is disabled before the new one is enabled, so only one stays
                // active.
                Shader.DisableKeyword(FOG_TYPE_KEYWORDS[(int)m_Type]);
                m_Type = value;
                Shader.EnableKeyword(FOG_TYPE_KEYWORDS[(int)m_Type]);
                UpdateFogParams();
                UpdateFogColor();
            }
        }
    }
    public float near  { 
        get { return m_Near;  }
        set { if (value!= m_Near) {
                m_Near = value;
                UpdateFogParams();
            }
        }
    }
    public float far { 
        get { return m_Far;   }
        set { if (value!= m_Far) {
                m_Far = value;
                UpdateFogParams();
            }
        }
    }
    public float density { 
        get { return m_Density; }
        set { if (value!= m_Density) {
                m_Density = value;
                UpdateFogParams();
            }
        }
    }
    public Color color { 
        get { return m_Color; }
        set { if (value!= m_Color) {
                m_Color = value;
                UpdateFogColor();
            }
        }
    }

	// Use this for initialization
	void Start()
	{
        // Disable fog keywords
        for (int i = 0; i < FOG_TYPE_KEYWORDS.Length; ++i)
            Shader.DisableKeyword(FOG_TYPE_KEYWORDS[i]);

        // Enable correct keyword & handle the rest (global setting)
        Shader.EnableKeyword(FOG_TYPE_KEYWORDS[(int)mode]);
        UpdateFogParams();
        UpdateFogColor();
		
	}

    void UpdateFogParams()
    {
        // In None mode the globals are left as they were. Switching back to Linear re-sends them
        // through the mode setter.
        if (mode != FogType.None)
            Shader.SetGlobalVector("_GlobalAdditiveFogParams", new Vector4(m_Density, m_Density, m_Near, (m_Far - m_Near)));
    }

    void UpdateFogColor()
    {
        if (mode != FogType.None)
            Shader.SetGlobalColor("_GlobalAdditiveFogColor", m_Color);
    }

}
