/* Plain stand-in for the device's analysis header: the device's own code is not rebuilt here. It
 * declares the entry point that Analysis.c implements. */
#ifndef HSDA_H
#define HSDA_H

#define HSDA_PRESSURE_ARRAY_SIZE 1440

typedef struct
{
    double maxPressure;
    double maxPressureAngle;
    double grossImep;
} HsdaAnalysisResult;

/* Analyses one cycle of pressure (bar) and volume (any unit) samples taken every 0.5 deg from
 * -360 deg; returns 0 on success. */
int hsdaAnalyzeCycle(const double *pressure, const double *volume, int size, HsdaAnalysisResult *result);

#endif
