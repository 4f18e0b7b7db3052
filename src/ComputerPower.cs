/*
 * Immutable set of machine coefficients that turns an application's CPU, GPU and RAM demands into
 * a frame rate and a freeze factor. It sums the processor, graphics and memory times and divides
 * 1000 by the total.
 */
using UnityEngine;

public struct ComputerPower
{
    public readonly float procCoeff,needHeatResistCoeff, gpuCoeff, ramCoeff;
    public readonly int ramMemGb;
    public readonly bool hasSsd;
    public readonly float frameCoolerCf,cpuCoolerCf;
    public ComputerPower(float prCf, float heatResCf, float gpCf, float rmCf, int rMemGbm, bool ssd, float frCoolCf, float cpCoolCf)
    {
        procCoeff = prCf;  
        gpuCoeff = gpCf;
        ramCoeff = rmCf;
        ramMemGb = rMemGbm;
        hasSsd = ssd;
        frameCoolerCf = frCoolCf;
        cpuCoolerCf = cpCoolCf;
        needHeatResistCoeff = heatResCf;
    }

    public FPSData CalculateFps(DiskData.AppSpecifications specifications) =>
        CalculateFps(specifications.cpCf, specifications.gpCf, specifications.ramGb);

    public FPSData CalculateFps(float cpuCf,float gpCf,int ramGb)
    {
        FPSData data = new FPSData();

        // The ratio is the CPU cooler plus a quarter of the frame cooler, over the heat the CPU
        // needs. Lerp clamps it to 0..1, so the result stays within 0.5..1. For example, 0.6 and
        // 0.8 against a need of 1 give t = 0.8 and 0.9.
        float heatedCoeff = Mathf.Lerp(0.5f, 1, (cpuCoolerCf + frameCoolerCf * 0.25f) / needHeatResistCoeff);
        float timeToUpdateFrameProc = 6.5f / ((procCoeff * heatedCoeff / cpuCf));
        float timeToUpdateFrameGpu = 6.5f / ((gpuCoeff / gpCf));
        float timeToRamLoad = 0.2f / ramCoeff;

        // Under 0.7 the factor adds up to 0.2 freeze, growing linearly as it falls toward 0.5.
        if (heatedCoeff < 0.7f)
        {
            data.freezeCoeff += (0.7f - heatedCoeff) / 0.2f * 0.2f;
        }


        // When the app needs more RAM than is installed, the missing part is loaded from disk. An
        // SSD adds 1 to the load time, while a drive without one adds 2 and a fixed 0.16 freeze.
        if (ramGb > ramMemGb)
        {
            if (hasSsd)
                timeToRamLoad += 1;
            else
            {
                timeToRamLoad += 2;
                data.freezeCoeff += 0.16f;
            }
        }
        // For example, 6.5 + 6.5 + 0.2 = 13.2, and 1000 / 13.2 truncates to 75 fps.
        data.fps = (int)(1000 / (timeToUpdateFrameProc + timeToUpdateFrameGpu + timeToRamLoad));

        return data;
    }

    public struct FPSData
    {
        public int fps;
        public float freezeCoeff;
        /// <summary>
        /// The freeze time is half the accumulated coefficient.
        /// </summary>
        public float freezeTime => freezeCoeff * 0.5f;
    }
}
