/*
 * Collects the mesh, skinned mesh and optional particle renderers under registered GameObjects and
 * switches them together. AddRendererObject walks an object and its children into one
 * RenderObject, drops objects with nothing to draw, and applies the current visibility to the
 * whole list. SetVisibility, SetMaterialColorProperty, SetMeshRendererLayer and the off-screen
 * flag then loop over the cached RenderObjects instead of searching the hierarchy again. Material
 * copies made for color changes are owned here and destroyed by Clear or RemoveRendererObject, so
 * objects should be removed through this class rather than just dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class RendererManager {
    /// <summary>
    /// Last value passed to SetVisibility; each newly added object is forced to it, and Clear
    /// resets it to false.
    /// </summary>
    private bool visible;

    /// <summary>
    /// Cache for one registered GameObject: its renderers by kind plus the material copies this
    /// manager must destroy.
    /// </summary>
    private class RenderObject {
        public GameObject ownerObject;
        public ComponentManager<MeshRenderer> meshRenderers;
        public ComponentManager<SkinnedMeshRenderer> meshRenderersSkinned;
        public ComponentManager<ParticleSystem> pfxRenderers;
        public List<Material> materialInstances;

        /// <summary>
        /// Initial capacity handed to each ComponentManager's Allocate.
        /// </summary>
        private static readonly int ComponentCount = 10;

        public RenderObject() {
            meshRenderers = new ComponentManager<MeshRenderer>();
            meshRenderersSkinned = new ComponentManager<SkinnedMeshRenderer>();
            pfxRenderers = new ComponentManager<ParticleSystem>();

            meshRenderers.Allocate(ComponentCount);
            meshRenderersSkinned.Allocate(ComponentCount);
            pfxRenderers.Allocate(ComponentCount);

            materialInstances = new List<Material>();
        }

        /// <summary>
        /// Material copies go to Loader.Instance.DestroyObject before the lists are emptied, since
        /// clearing the list alone would drop the only references to them.
        /// </summary>
        public void Clear() {
            for (int i = 0; i < materialInstances.Count; ++i) {
                Loader.Instance.DestroyObject(materialInstances[i]);
            }
            materialInstances.Clear();

            meshRenderers.Clear();
            meshRenderersSkinned.Clear();
            pfxRenderers.Clear();
        }

        public void AddMeshRenderer(MeshRenderer renderer, bool instanceMaterial) {
            meshRenderers.AddComponent(renderer);

            // Reading renderer.materials makes Unity give the renderer its own material copies;
            // they are kept so SetMaterialColorProperty can tint this object alone and Clear can
            // destroy them. With instanceMaterial false no copies are made and color changes skip
            // this renderer.
            if (instanceMaterial) {
                // Instance materials; will destroy these later
                materialInstances.AddRange(renderer.materials);
            }
        }

        public void AddSkinnedMeshRenderer(SkinnedMeshRenderer renderer) {
            // Skinned renderers are always instanced, whatever the caller passed for mesh
            // renderers.
            meshRenderersSkinned.AddComponent(renderer);
            materialInstances.AddRange(renderer.materials);
        }

        public void AddParticleSystem(ParticleSystem[] systems) {
            pfxRenderers.AddComponents(systems);
        }
    }

    private bool clearPfxOnInvisible;
    /// <summary>
    /// Write-only; read by SetVisibility when hiding, to also wipe particles already emitted.
    /// </summary>
    public bool ClearPfxOnInvisible { set { clearPfxOnInvisible = value; } }

    private bool updateOffSceenSkinnedMeshes;
    /// <summary>
    /// Setting the value also pushes it to skinned renderers already registered; renderers added
    /// later pick it up in AddRendererObject.
    /// </summary>
    public bool UpdateOffSceenSkinnedMeshes {
        set {
            updateOffSceenSkinnedMeshes = value;
            UpdateSkinnedMeshOffSceenStatus();
        }
    }


    List<RenderObject> rendererObjects;

    public bool Visible { get { return visible; } }

    public RendererManager() {
        updateOffSceenSkinnedMeshes = true;    // Always turn on off- screen skinned meshes; let anim. manager control who and what is offscreen
        rendererObjects = new List<RenderObject>();
    }

    public void Clear() {
        for (int i = 0; i < rendererObjects.Count; ++i) {
            rendererObjects[i].Clear();
        }
        rendererObjects.Clear();

        visible = false;
    }

    public void AddRendererObject(GameObject rendererObj, bool instanceMeshRenderers, bool cachePfx = false) {
        if (rendererObj == null) return;
        bool hasRenderer = false;

        // Create draw asset and cache reused components
        RenderObject newDrawObject = new RenderObject();
        newDrawObject.ownerObject = rendererObj;

        // The as cast leaves null when the root renderer is of the other kind, so at most one of
        // the two root branches below runs.
        MeshRenderer meshRenderer = rendererObj.renderer != null ? rendererObj.renderer as MeshRenderer : null;
        if (meshRenderer != null) {
            newDrawObject.AddMeshRenderer(meshRenderer, instanceMeshRenderers);
            hasRenderer = true;
        }

        SkinnedMeshRenderer skinnedMeshRenderer = rendererObj.renderer != null ? rendererObj.renderer as SkinnedMeshRenderer : null;
        if (skinnedMeshRenderer != null) {
            skinnedMeshRenderer.updateWhenOffscreen = updateOffSceenSkinnedMeshes;
            newDrawObject.AddSkinnedMeshRenderer(skinnedMeshRenderer);
            hasRenderer = true;
        }

        // GetComponentsInChildren also returns components on rendererObj itself, so the root
        // renderer found above is skipped to avoid registering it, and instancing its materials,
        // twice.
        MeshRenderer[] childRenderer = rendererObj.GetComponentsInChildren<MeshRenderer>();
        if (childRenderer.Length > 0) {
            foreach (MeshRenderer child in childRenderer) {
                if (child != meshRenderer) {
                    newDrawObject.AddMeshRenderer(child, instanceMeshRenderers);
                    hasRenderer = true;
                }
            }
        }

        SkinnedMeshRenderer[] childSkinnedRenderer = rendererObj.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (childSkinnedRenderer.Length > 0) {
            foreach (SkinnedMeshRenderer child in childSkinnedRenderer) {
                if (child != skinnedMeshRenderer) {
                    child.updateWhenOffscreen = updateOffSceenSkinnedMeshes;
                    newDrawObject.AddSkinnedMeshRenderer(child);
                    hasRenderer = true;
                }
            }
        }

        // Only cache PFX renderers if specified
        if (cachePfx) {
            // Particle systems only follow SetVisibility when cached here; otherwise their play
            // state is left alone.
            ParticleSystem[] pfxRenderer = rendererObj.GetComponentsInChildren<ParticleSystem>();
            if (pfxRenderer.Length > 0) {
                newDrawObject.AddParticleSystem(pfxRenderer);
                hasRenderer = true;
            }
        }

        // An object with no renderer of any kind is discarded. SetVisibility re-applies the
        // current state to every cached object so the new one matches, e.g. after
        // SetVisibility(false) a newly added object starts hidden.
        if (hasRenderer) {
            rendererObjects.Add(newDrawObject);
            SetVisibility(visible);
        }
    }

    public void RemoveRendererObject(GameObject rendererObj) {
        if (rendererObj == null) return;

        // Only the first entry with this owner is removed; adding the same GameObject twice leaves
        // a second entry behind.
        for (int i = 0; i < rendererObjects.Count; ++i ) {
            if (rendererObjects[i].ownerObject == rendererObj) {
                rendererObjects[i].Clear();
                rendererObjects.Remove(rendererObjects[i]);
                break;
            }
        }
    }


    /// <summary>
    /// Enables or disables mesh and skinned renderers and plays or stops cached particle systems.
    /// The null checks skip components destroyed since they were cached, which Unity compares equal
    /// to null.
    /// </summary>
    public void SetVisibility(bool vis) {

        MeshRenderer component;
        SkinnedMeshRenderer skinnedComponent;
        ParticleSystem pfxComponent;
        for (int i = 0; i < rendererObjects.Count; ++i) {
            RenderObject drawObj = rendererObjects[i];

            for (int j = 0; j < drawObj.meshRenderers.ComponentCount; ++j) {
                component = drawObj.meshRenderers.componentPool[j];
                if (component != null) {
                    component.enabled = vis;
                }
            }

            for (int j = 0; j < drawObj.meshRenderersSkinned.ComponentCount; ++j) {
                skinnedComponent = drawObj.meshRenderersSkinned.componentPool[j];
                if (skinnedComponent != null) {
                    skinnedComponent.enabled = vis;
                }
            }

            for (int j = 0; j < drawObj.pfxRenderers.ComponentCount; ++j) {
                pfxComponent = drawObj.pfxRenderers.componentPool[j];
                if (pfxComponent != null) {
                    if (vis) {
                        pfxComponent.Play();
                    }
                    else {
                        // Stop halts emission; Clear, when asked for, also removes particles still
                        // alive so nothing lingers while hidden.
                        pfxComponent.Stop();
                        if (clearPfxOnInvisible) {
                            pfxComponent.Clear();
                        }
                    }
                }
            }
        }

        visible = vis;
    }

    /// <summary>
    /// Only reaches material copies gathered at registration, so renderers added without instancing
    /// keep their shared materials untouched.
    /// </summary>
    public void SetMaterialColorProperty(string propName, Color color) {
        for (int i = 0; i < rendererObjects.Count; ++i) {
            RenderObject drawObj = rendererObjects[i];
            for (int j = 0; j < drawObj.materialInstances.Count; ++j) {
                drawObj.materialInstances[j].SetColor(propName, color);
            }
        }
    }

    /// <summary>
    /// Only renderers whose own GameObject is on layer 0, Unity's Default layer, are moved;
    /// children already set to another layer keep it. Particle systems are not touched.
    /// </summary>
    public void SetMeshRendererLayer(int layer) {
        MeshRenderer component;
        SkinnedMeshRenderer skinnedComponent;
        for (int i = 0; i < rendererObjects.Count; ++i) {
            RenderObject drawObj = rendererObjects[i];

            for (int j = 0; j < drawObj.meshRenderers.ComponentCount; ++j) {
                component = drawObj.meshRenderers.componentPool[j];
                if (component != null && component.gameObject.layer == 0) {
                    component.gameObject.layer = layer;
                }
            }

            for (int j = 0; j < drawObj.meshRenderersSkinned.ComponentCount; ++j) {
                skinnedComponent = drawObj.meshRenderersSkinned.componentPool[j];
                if (skinnedComponent != null && skinnedComponent.gameObject.layer == 0) {
                    skinnedComponent.gameObject.layer = layer;
                }
            }
        }
    }

    void UpdateSkinnedMeshOffSceenStatus() {
        SkinnedMeshRenderer component;

        for (int i = 0; i < rendererObjects.Count; ++i) {
            RenderObject drawObj = rendererObjects[i];
            for (int j = 0; j < drawObj.meshRenderersSkinned.ComponentCount; ++j) {
                component = drawObj.meshRenderersSkinned.componentPool[j];
                if (component != null) {
                    component.updateWhenOffscreen = updateOffSceenSkinnedMeshes;
                }
            }
        }
    }
}
