using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using ZXing;
using ZXing.QrCode;

public static class GameUtil
{
    public static string NewGuid()
    {
        return CSharpVitamins.ShortGuid.NewGuid();
    }

    public static long NewGuidLong()
    {
        return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
    }

    public static string GetTranslation(this string Term, params object[] args)
    {
        if (LocalizationManager.TryGetTranslation(Term, out string translation))
        {
            return string.Format(translation, args).Replace("\\n", "\n");
        }

        return string.Format(Term, args).Replace("\\n", "\n");
    }

    public static bool IsUnityDevelopmentBuild()
    {
#if (DEVELOPMENT_BUILD || UNITY_EDITOR)
        return true;
#else
        return false;
#endif
    }

    public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
    {
        T component = obj.GetComponent<T>();
        if (component == null)
        {
            component = obj.AddComponent<T>();
        }

        return component;
    }

    public static void CopyValuesTo<T>(this ICollection<T> obj, ICollection<T> other)
    {
        other.Clear();
        foreach (var item in obj)
        {
            other.Add(item);
        }
    }

    public static Color getColorFromString(string htmlValue)
    {
        Color color;
        if (ColorUtility.TryParseHtmlString(htmlValue, out color))
        {
            return color;
        }
        return Color.white;
    }

    public static Transform Clear(this Transform transform)
    {
        foreach (Transform t in transform)
        {
            GameObject.Destroy(t.gameObject);
        }
        return transform;
    }

    public static Vector3 getSpawnPoint()
    {
        Vector3 result = Vector3.zero;
        SpawnPoint[] sp = GameObject.FindObjectsOfType<SpawnPoint>();

        if (sp.Length > 0)
        {
            List<SpawnPoint> vaildPoints = new List<SpawnPoint>();
            foreach (SpawnPoint point in sp)
            {
                if (point.canSpawned())
                {
                    vaildPoints.Add(point);
                }
            }

            if (vaildPoints.Count > 0)
            {
                result = vaildPoints[UnityEngine.Random.Range(0, vaildPoints.Count)].transform.position;
            }
            else
            {
                result = sp[UnityEngine.Random.Range(0, sp.Length)].transform.position;
            }
        }
        return result;
    }

    public static IList<Transform> getAllChildren(this Transform transform)
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform item in transform)
        {
            children.Add(item);
        }
        return children;
    }

    //Scale a Texture2D (source) By Nearest Neighbour Method.
    //scale the image by moving from (x,y - pixel by pixel) to a new spot in the 2Dimage array

    //rate must be an integer, such as 2, 3, 4
    public static Texture2D CeateTexture_With_Scale(Texture2D source, int rate)
    {
        int newWidth = source.width * rate;
        int newHeight = source.height * rate;

        Texture2D result = new Texture2D(newWidth, newHeight, source.format, false);
        for (int y = 0; y < result.height; ++y)
        {
            for (int x = 0; x < result.width; ++x)
            {
                Color newColor = source.GetPixel(x / rate, y / rate);
                result.SetPixel(x, y, newColor);
            }
        }
        result.Apply();
        return result;
    }

    public static void DrawRect(Texture2D texture, Rect rect, Color color)
    {
        for (int y = 0; y < rect.height; ++y)
        {
            for (int x = 0; x < rect.width; ++x)
            {
                texture.SetPixel((int)rect.x + x, (int)rect.y + y, color);
            }
        }

        texture.Apply();
    }

    public static Sprite GenerateQR(string text)
    {
        var texture = new Texture2D(256, 256);
        var color32 = Encode(text, texture.width, texture.height);
        texture.SetPixels32(color32);

        texture.Apply();

        var sprite = Sprite.Create(texture, new Rect(0, 0, 256, 256), Vector2.zero);
        return sprite;
    }

    static Color32[] Encode(string textForEncoding, int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }

    public static Texture2D LoadTexture(string FilePath)
    {
        //是否存在文件  
        if (File.Exists(FilePath))
        {
            byte[] data = File.ReadAllBytes(FilePath);//读取文件数据  
            Texture2D tex = new Texture2D(2, 2);//创建图片  
            if (tex.LoadImage(data))//加载文件数据  
            {
                return tex;
            }
        }
        return null;
    }

    public static void FlipWithoutChildren(this Transform transform, string unFlipTags = null)
    {
        IList<Transform> children = transform.getAllChildren();
        foreach (var item in children)
        {
            if (string.IsNullOrEmpty(unFlipTags) || !unFlipTags.Equals(item.tag))
            {
                item.parent = null;
            }
        }

        transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        foreach (var item in children)
        {
            if (string.IsNullOrEmpty(unFlipTags) || !unFlipTags.Equals(item.tag))
            {
                item.parent = transform;
            }
        }
    }

    public static string ToMinuteSecondString(int Second)
    {
        int minute = Second / 60;
        int second = Second % 60;
        return minute != 0 ? minute + ":" + second.ToString("00") : second.ToString();
    }

    public static void GetCopyOf(this SpriteRenderer comp, SpriteRenderer other)
    {
        comp.sprite = other.sprite;
    }

    public static void GetCopyOf(this Rigidbody2D comp, Rigidbody2D other)
    {
        comp.mass = other.mass;
        comp.drag = other.drag;
        comp.angularDrag = other.angularDrag;
        comp.gravityScale = other.gravityScale;
    }

    public static void GetCopyOf(this PolygonCollider2D comp, PolygonCollider2D other)
    {
        comp.points = other.points;
    }
}
