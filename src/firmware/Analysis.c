/* Plain stand-in for the device's analysis source: the device's own code is not rebuilt here. It
 * finds the peak pressure and its angle and integrates p dV over the cycle. */
#include "Hsda.h"

int hsdaAnalyzeCycle(const double *pressure, const double *volume, int size, HsdaAnalysisResult *result)
{
    double work = 0.0;
    double minVolume = volume[0];
    double maxVolume = volume[0];
    int i;

    if (size < 2)
    {
        return -1;
    }
    result->maxPressure = pressure[0];
    result->maxPressureAngle = -360.0;
    for (i = 1; i < size; i++)
    {
        if (pressure[i] > result->maxPressure)
        {
            result->maxPressure = pressure[i];
            result->maxPressureAngle = -360.0 + 0.5 * i;
        }
        work += 0.5 * (pressure[i] + pressure[i - 1]) * (volume[i] - volume[i - 1]);
        minVolume = volume[i] < minVolume ? volume[i] : minVolume;
        maxVolume = volume[i] > maxVolume ? volume[i] : maxVolume;
    }
    result->grossImep = work / (maxVolume - minVolume);
    return 0;
}
