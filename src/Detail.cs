/*
 * Gives a mesh two paintable RGBA textures: a locations map shown as the material's base map, and
 * a solution map. It builds one GPU command buffer per tool that draws the mesh into a shared
 * render target and copies the result back. Awake creates the textures and drying materials before
 * InitBuffs, because the buffers bind those exact objects. TexturePaint fetches a buffer with
 * GetPaintBuffer, attaches it to its camera and calls Painting every frame while this object is
 * the target. A per-physics-step delegate runs Drying, which blurs and steps the solution map
 * until dry_timer elapses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Detail : MonoBehaviour, IPaintable
{
    MeshFilter filter;

    /// <summary>
    /// Sets the size of both textures and the render target, so CopyTexture always copies between
    /// equal sizes; change it before Awake.
    /// </summary>
    public int resolution = 512;

    public Texture2D solution_tex, locations_tex;
    public float crack_intensity = 0;

    RenderTexture renderTarget;
    

    Dictionary<Tool, CommandBuffer> tools = new Dictionary<Tool, CommandBuffer>();
    
    Material alphamat;
    Material drymaterial;
    Material stepmat;

    /// <summary>
    /// Seconds of drying after the last acid stroke, before the final alpha pass.
    /// </summary>
    const float dry_timer = 60;
    //Инициилазация буффера рисования
    void InitBuffs() {
        Matrix4x4 trans = transform.localToWorldMatrix;
        filter = GetComponent<MeshFilter>();

        // One target shared by every tool buffer and every drying pass; each result is copied out
        // before the next use.
        renderTarget = new RenderTexture(resolution, resolution, 0);
        // Assigns the shared material, so every renderer using that material shows this object's
        // locations map.
        GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_BaseMap", locations_tex);

        Texture2D pattern = Resources.Load<Texture2D>("Brushes/def");
        

        // Needs a TexturePaint in the scene with its shaders assigned, or the material creation
        // below fails.
        TexturePaint paint = Singleton<TexturePaint>.get;
        Material clear = new Material(paint.modifyTexture);
        clear.SetColor("_Color", Color.red);
        clear.SetInt("_Code", 5);
        // A null source makes the blit just run modifyTexture mode 5 with the chosen colour; the
        // result then seeds locations_tex.
        Graphics.Blit(null, renderTarget, clear);
        Graphics.CopyTexture(renderTarget, locations_tex);
        clear.SetColor("_Color", new Color(1, 0, 0, 1));
        Graphics.Blit(null, renderTarget, clear);
        Graphics.CopyTexture(renderTarget, solution_tex);

        // The acid buffers clear the target, draw the mesh with a spray shader that samples the
        // solution map, and copy the result back over it.
        CommandBuffer commandBuffer = new CommandBuffer();
        commandBuffer.name = "acidrust_det";

        Material mat = new Material(paint.sprayDetail);
        mat.SetColor("_Color", Color.red);
        mat.mainTexture = solution_tex;
        mat.SetFloat("_BrushSize", 40f);
        mat.SetTexture("_PatternFull", pattern);
        commandBuffer.SetRenderTarget(renderTarget);
        commandBuffer.ClearRenderTarget(true,true,new Color(0,0,0,0));
        // The identity matrix leaves placement to the shader, which gets the object matrix from
        // the global mesh_Object2World.
        commandBuffer.DrawMesh(filter.sharedMesh, Matrix4x4.identity, mat);
        commandBuffer.CopyTexture(renderTarget, solution_tex);

        tools.Add(Tool.AcidRust,commandBuffer);

        commandBuffer = new CommandBuffer();
        commandBuffer.name = "acidshit_det";
         mat = new Material(paint.sprayDetail);
        mat.SetColor("_Color", Color.green);
        mat.mainTexture = solution_tex;
        mat.SetFloat("_BrushSize", 40f);
        mat.SetTexture("_PatternFull", pattern);
        commandBuffer.SetRenderTarget(renderTarget);
        commandBuffer.ClearRenderTarget(true,true,new Color(0,0,0,0));
        commandBuffer.DrawMesh(filter.sharedMesh, Matrix4x4.identity, mat);
        commandBuffer.CopyTexture(renderTarget, solution_tex);

        tools.Add(Tool.AcidShit,commandBuffer);


        commandBuffer = new CommandBuffer();
        commandBuffer.name = "brush_det";
        mat = new Material(paint.BrushDetail);
        mat.mainTexture = locations_tex;
        mat.SetTexture("_Solution", solution_tex);
        mat.SetTexture("_PatternFull", Resources.Load<Texture2D>("Brushes/patfull"));
        mat.SetTexture("_PatternPartial", Resources.Load<Texture2D>("Brushes/partial"));
        mat.SetFloat("_BrushSize", 10f);

        int buff = Shader.PropertyToID("_ConsumerTex");
        // A temporary texture obtained under a property ID is bound to that shader name, so the
        // modifyTexture blits later in this buffer can read the brush stroke as _ConsumerTex.
        commandBuffer.GetTemporaryRT(buff, renderTarget.descriptor);
        commandBuffer.SetRenderTarget(buff);
        commandBuffer.ClearRenderTarget(true,true,new Color(0,0,0,0));
        commandBuffer.DrawMesh(filter.sharedMesh, Matrix4x4.identity, mat);

        mat = new Material(paint.modifyTexture);
        mat.SetInt("_Code", 2);
        
        // The stroke is applied to the locations map in mode 2 and to the solution map in mode 1,
        // each copied back before the next blit reads it.
        commandBuffer.Blit(locations_tex, renderTarget, mat);
        commandBuffer.CopyTexture(renderTarget, locations_tex);
        mat = new Material(paint.modifyTexture);
        mat.SetInt("_Code", 1);
        commandBuffer.Blit(solution_tex, renderTarget, mat);
        commandBuffer.CopyTexture(renderTarget, solution_tex);

        // Released inside the same buffer, so each camera execution gets and frees its own
        // temporary texture.
        commandBuffer.ReleaseTemporaryRT(buff);
        tools.Add(Tool.Brush,commandBuffer);

        commandBuffer = new CommandBuffer();
        // The sponge draws only into the locations map and leaves the solution map untouched.
        commandBuffer.name = "sponge_det";
        mat = new Material(paint.SpongeDetail);
        mat.SetTexture("_PatternFull", Resources.Load<Texture2D>("Brushes/patfull"));
        mat.SetFloat("_BrushSize", 10f);
        mat.SetTexture("_MainTex", locations_tex);
        commandBuffer.SetRenderTarget(renderTarget);
        commandBuffer.ClearRenderTarget(true,true,new Color(0,0,0,0));
        commandBuffer.DrawMesh(filter.sharedMesh, Matrix4x4.identity, mat);
        commandBuffer.CopyTexture(renderTarget,locations_tex);

        tools.Add(Tool.Sponge,commandBuffer);

    }

    void InitDryMaterial() {
        
        drymaterial = new Material(Singleton<TexturePaint>.get.BlurDetail);
        alphamat = new Material(Singleton<TexturePaint>.get.modifyTexture);
        stepmat = new Material(Singleton<TexturePaint>.get.modifyTexture);
        stepmat.SetInt("_Code", 4);
        stepmat.SetFloat("_Timer", dry_timer);
        // Matches the 0.5 s interval at which Drying applies this material.
        stepmat.SetFloat("_deltaTime", 0.5f);
        alphamat.SetInt("_Code", 3);
        drymaterial.SetFloat("_Offset", 0.005f);
    }

    

    float drying_t = 0;
    float alphatimer = 0;
    /// <summary>
    /// Runs once per physics step while subscribed. It blurs the solution map every step, applies
    /// the step pass about every half second, and after dry_timer applies the alpha pass once and
    /// unsubscribes itself.
    /// </summary>
    void Drying(float deltatime) {
        drying_t += deltatime;
        alphatimer += deltatime;

        // Scales blur strength with the step length but keeps it in range: a step of 0.02 gives
        // 0.16, 0.005 is raised to 0.08, and 0.05 is cut to 0.2.
        drymaterial.SetFloat("_deltaTime",Mathf.Clamp(deltatime * 8f, 0.08f, 0.2f));
        Graphics.Blit(solution_tex, renderTarget,drymaterial);
        Graphics.CopyTexture(renderTarget, solution_tex);
        // Testing against an accumulator rather than each step keeps the interval near 0.5 s
        // whatever the physics rate.
        if(alphatimer > 0.5f) {
            alphatimer = 0;
            Graphics.Blit(solution_tex, renderTarget,stepmat);
            Graphics.CopyTexture(renderTarget, solution_tex);
        }
        if(drying_t > dry_timer) {
            drying_t = 0;
            alphatimer = 0;
            // Unsubscribing stops further blurring until an acid stroke or Start subscribes again.
            actions -= Drying;
            Graphics.Blit(solution_tex, renderTarget,alphamat);
            Graphics.CopyTexture(renderTarget, solution_tex);
        }
    }

    public void StartPaint(Tool tool)
    {
        

    }

    public void EndPaint(Tool tool)
    {
    }

    public void Painting(Tool tool)
    {
        // Only acid tools wet the surface. Each frame of painting restarts the 60 s countdown, so
        // drying finishes 60 s after the last stroke.
        if(tool == Tool.AcidShit || tool == Tool.AcidRust) {
            drying_t = 0;
            // Removing before adding keeps exactly one subscription; a second add would run Drying
            // twice per step.
            actions -= Drying;
            actions += Drying;
        }
    }

    public bool RequestDraw(Tool tool)
    {
        return true;
    }

    public GameObject gmObj => gameObject;

    /// <summary>
    /// The textures must exist before InitBuffs binds them to materials and copies into them.
    /// </summary>
    void Awake()
    {
        Create();
        InitDryMaterial();
        InitBuffs();
    }

    /// <summary>
    /// Drying also starts once at scene start, so the initial maps get a drying cycle without any
    /// painting.
    /// </summary>
    void Start() {
        drying_t = 0;
        alphatimer = 0;
        actions -= Drying;
        actions += Drying;

    }

    /// <summary>
    /// Invoked with the fixed step length; holds Drying only while a drying cycle is running.
    /// </summary>
    System.Action<float> actions ;
    void FixedUpdate() {
        actions?.Invoke(Time.fixedDeltaTime);
    }

    void Create() {
        solution_tex = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
        locations_tex = new Texture2D(resolution, resolution, TextureFormat.RGBA32, false);
    }

    /// <summary>
    /// Tools without a registered buffer yield null, which TexturePaint treats as nothing to
    /// attach.
    /// </summary>
    public CommandBuffer GetPaintBuffer(Tool tool)
    {
        if(tools.ContainsKey(tool))
        return tools[tool];
        return null;
    }
}
