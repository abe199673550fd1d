/*
 * Builds picture paths. It inserts a resolution suffix before a file's extension and turns the
 * result into a path under the web application's root, using the current HTTP request.
 */
using System;
using System.Web;

using QuasaLia.WAModel.ViewModels;

public sealed class Utility
{
    public const string BLANK_USER_PHOTO = "../uploads/photos/unload.jpg";

    private Utility()
    {
    }

    public static string GetProjectPhoto(ProjectViewModel project, string res)
    {
        return string.Format("{0}/{1}{2}{3}{4}.jpg", "../Project/ProjectPics", project.CreationCode, project.CategoryId, project.ProjectUserId, res);
    }

    /// <summary>
    /// Splits at the last dot, so 'pics/p1.jpg' with '200' gives 'pics/p1_200.jpg'. Throws
    /// ArgumentException when the URL has no dot.
    /// </summary>
    public static string GetPictureUrl(string orgUrl, string resolution)
    {
        if (orgUrl.IndexOf('.') == -1) throw new ArgumentException("图片地址不合法", "orgUrl");
        string left = orgUrl.Substring(0, orgUrl.LastIndexOf('.'));
        string right = orgUrl.Substring(orgUrl.LastIndexOf('.'));
        return string.Format("{0}_{1}{2}", left, resolution, right);
    }
    public static string Content(string content)
    {
        return HttpContext.Current.Request.ApplicationPath + "/" + content;
    }

    public static string GetRootPicturePath(string orgUrl, string resolution)
    {
        string pictureUrl = GetPictureUrl(orgUrl, resolution);
        // Drops everything before the first slash, so '../x_s.jpg' becomes '/x_s.jpg'. A URL with
        // no slash makes Substring throw.
        string relativePath = pictureUrl.Substring(pictureUrl.IndexOf('/'));
        return Content(relativePath);
    }
}
