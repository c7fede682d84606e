/*
 * Declares platform helpers for hashing text, measuring text size, deleting a file by path,
 * adjusting corner radii, opening date and time settings and reading screen metrics.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace LansaVo.Interfaces;

/// <summary>
/// An interface to support various utilty methods.
/// </summary>
public interface ICrossUtils
{
    string ComputeMd5Hash(string text);
    Size CalculateLabelBounds(Label label);
    Size CalculateLabelBounds(string text, double fontSize, bool isBold, bool isItalic);
    void DeleteFile(string path);
    float GetCompatibleCornerRadius(float requestedCornerRadius);
    void OpenDateAndTimeSettings();
    int ScreenWidth();
    float ScreenDensity();
}
