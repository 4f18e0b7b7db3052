/*
 * Drives painting on an IPaintable. Number keys 1 to 4 pick a tool, and the target's command
 * buffer for that tool is attached to the camera so it runs during rendering. Each frame the class
 * publishes a random value. While a target is active it raycasts from the mouse and sets global
 * shader properties for hit point, normal, tangent, object matrix and button state. StartPaint and
 * EndPaint keep at most one buffer attached, and a null curr_gm switches the per-frame painting
 * off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

//Класс реализующий логику рисования групповых команд
public class TexturePaint : MonoBehaviour
{
    

    CommandBuffer cb;

    RenderTexture rendtex;

    RenderTexture runtimeTexture;
    public MeshFilter mesh;
    public Material mat;
    public Camera cam;
    public Material destinat;
    public Texture2D pattern;
    public GameObject plane;
    public Detail det;
    public Shader modifyTexture;
    public Shader sprayDetail;
    public Shader BrushDetail;
    public Shader SpongeDetail;
    public Shader BlurDetail;
    static Dictionary<KeyCode, Tool> getTool = new Dictionary<KeyCode, Tool>() {

        {KeyCode.Alpha1, Tool.AcidRust},
        {KeyCode.Alpha2, Tool.AcidShit},
        {KeyCode.Alpha3, Tool.Brush},
        {KeyCode.Alpha4, Tool.Sponge}

    };


    /// <summary>
    /// Returns false and AcidRust for keys with no tool, including non-key GUI events, whose
    /// keyCode matches no entry.
    /// </summary>
    static bool GetTool(KeyCode code, out Tool t) {
        t = Tool.AcidRust;
        if(getTool.ContainsKey(code)) {
            t = getTool[code];
            return true;
        }else return false;
    }

    //Начинаем рисовать желаемым инструментом
    Tool curr_tool;

    private void Start() {
        StartPaint(Tool.Sponge, det);
    }

    public void StartPaint(Tool tool, IPaintable painter) {
        // Detaches the previous buffer first, so a refused or missing tool leaves nothing attached
        // and painting stopped.
        EndPaint();
        if(!painter.RequestDraw(tool)) return;
        curr_cb = painter.GetPaintBuffer(tool);
        
        if(curr_cb != null) {
            
            

            // The camera runs the buffer at this point of every render until it is removed.
            cam.AddCommandBuffer(CameraEvent.AfterDepthTexture, curr_cb);
            curr_gm = painter.gmObj;
            pnt = painter;
            

            curr_tool = tool;
            pnt.StartPaint(curr_tool);
        }
    }
    //Заканчиваем рисовать
    public void EndPaint() {
        curr_gm = null;
        if(pnt != null)
            pnt.EndPaint(curr_tool);
        pnt = null;
        // The same buffer object must be removed from the same camera event it was added to.
        if(curr_cb != null) {
            cam.RemoveCommandBuffer(CameraEvent.AfterDepthTexture, curr_cb);
            curr_cb = null;
        }
    }
    CommandBuffer curr_cb;
    GameObject curr_gm;
    IPaintable pnt;
   
    private void OnGUI() { 
        
        if(GetTool(Event.current.keyCode, out Tool tool)) {
            // OnGUI can fire several times per frame, and the same key event would otherwise
            // restart the current tool repeatedly.
            if(!(tool == curr_tool)) {
                StartPaint(tool, det);
                
            }

            
        }
        
        
    }
    //ОСНОВНОЙ ЦИКЛ РИСОВАНИЯ ОБРАБОТЧИК
    private void Update() {
        
        

        // Set before the early return, so shaders get a fresh random value even when nothing is
        // being painted.
        Shader.SetGlobalFloat("_Random", Random.Range(0f, 1f));
        if(curr_gm == null) return;
        // Called every frame while a target is active, which lets acid tools keep resetting the
        // drying countdown.
        pnt.Painting(curr_tool);
//Этот код нужен для расчитывания качания кисти на основе пересечения с геометрией
        RaycastHit hit;
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);

        // Stays at infinity when the ray misses the target; converting from a Vector3 leaves w at
        // 0 until the button state is written.
        Vector4 mouse = Vector3.positiveInfinity;

        if (Physics.Raycast(ray, out hit)) {
            // Hits on other colliders are ignored, so only the current object moves the brush.
            if(hit.transform.gameObject == curr_gm) {
                mouse = hit.point;
                plane.transform.position = hit.point;
                plane.transform.rotation = Quaternion.LookRotation(hit.normal);
                // After LookRotation points forward along the normal, a quarter turn about local x
                // leaves forward perpendicular to the normal; that direction is sent as _Tangent.
                plane.transform.Rotate(new Vector3(-90, 0, 0), Space.Self);
                
                Shader.SetGlobalMatrix("mesh_Object2World", curr_gm.transform.localToWorldMatrix);
                Shader.SetGlobalVector("_Normal", hit.normal.normalized);
                Shader.SetGlobalVector("_Tangent", plane.transform.forward);
            }
        }
        
        // The w component carries the left button (1 down, 0 up), even when the position is
        // infinity.
        mouse.w = Input.GetMouseButton(0) ? 1 : 0;
        Shader.SetGlobalVector("_Mouse", mouse);
        
    }

   

}
