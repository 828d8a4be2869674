using UnityEngine;

namespace CyviLin.Util
{
    /// <summary>
    /// UnityEngine.Transform/RectTransform関連で使用するUtil
    /// </summary>
    public static class TransformUtil
    {
        #region "FIELD"
        /// <summary>
        /// 設定しない項目を示す定数
        /// </summary>
        public const float NC = -987654321f;
        #endregion // FIELD END

        #region "METHOD"
        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="gobject">GameObjectのRectTransformのコンポーネントを差し替えるGameObject</param>
        /// <param name="left">左のオフセット</param>
        /// <param name="top">上のオフセット</param>
        /// <param name="right">右のオフセット</param>
        /// <param name="bottom">下のオフセット</param>
        public static void SetRect(GameObject gobject, float left, float top, float right, float bottom)
        {
            // The cast throws InvalidCastException when the object's transform is a plain
            // Transform and not a RectTransform.
            SetRect((RectTransform)gobject.transform, left, top, right, bottom);
        }

        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="transform">GameObjectのRectTransformのコンポーネントの参照</param>
        /// <param name="left">左のオフセット</param>
        /// <param name="top">上のオフセット</param>
        /// <param name="right">右のオフセット</param>
        /// <param name="bottom">下のオフセット</param>
        public static void SetRect(RectTransform transform, float left, float top, float right, float bottom)
        {
            // 対象引数を調査
            // 未設定の場合は現在値を取得する。
            if (Mathf.Approximately(left, NC)) left = transform.offsetMin.x;
            // Right and top are kept as inward insets, so the stored offsetMax is negated on read
            // and again on write; e.g. offsetMax.x of -20 reads back as right 20.
            if (Mathf.Approximately(right, NC)) right = -transform.offsetMax.x;
            if (Mathf.Approximately(top, NC)) top = -transform.offsetMax.y;
            if (Mathf.Approximately(bottom, NC)) bottom = transform.offsetMin.y;

            // 値セット
            transform.offsetMin = new Vector2(left, bottom);
            // offsetMin carries left and bottom directly, while offsetMax carries the negated
            // right and top, so positive values always shrink the rect inward from its anchors.
            transform.offsetMax = new Vector2(-right, -top);
        }

        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="gobject">GameObjectのRectTransformのコンポーネントを差し替えるGameObject</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public static void SetRect(GameObject gobject, float width, float height)
        {
            SetRect((RectTransform)gobject.transform, width, height);
        }

        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="transform">GameObjectのRectTransformのコンポーネントの参照</param>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        public static void SetRect(RectTransform transform, float width, float height)
        {
            // 対象引数を調査
            // 未設定の場合は現在値を取得する。
            if (Mathf.Approximately(width, NC)) width = transform.sizeDelta.x;
            // Each axis falls back on its own, so SetRect(t, 100, NC) changes the width only and
            // keeps the current height.
            if (Mathf.Approximately(height, NC)) height = transform.sizeDelta.y;

            // 値セット
            transform.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="gobject">GameObjectのRectTransformのコンポーネントを差し替えるGameObject</param>
        /// <param name="minx">X Anchorの最小値</param>
        /// <param name="miny">Y Anchorの最小値</param>
        /// <param name="maxx">X Anchorの最大値</param>
        /// <param name="maxy">Y Anchorの最大値</param>
        public static void SetAnchor(this GameObject gobject, float minx, float miny, float maxx, float maxy)
        {
            // Same cast rule as the offset overload: the object must carry a RectTransform.
            SetAnchor((RectTransform)gobject.transform, minx, miny, maxx, maxy);
        }

        /// <summary>
        /// 引数で与えたGameObjectのRectTransformの設定を指定したものへ入れ替える
        /// </summary>
        /// <param name="transform">GameObjectのRectTransformのコンポーネントの参照</param>
        /// <param name="minx">X Anchorの最小値</param>
        /// <param name="miny">Y Anchorの最小値</param>
        /// <param name="maxx">X Anchorの最大値</param>
        /// <param name="maxy">Y Anchorの最大値</param>
        public static void SetAnchor(RectTransform transform, float minx, float miny, float maxx, float maxy)
        {
            // 対象引数を調査
            // 未設定の場合は現在値を取得する。
            if (Mathf.Approximately(minx, NC)) minx = transform.anchorMin.x;
            if (Mathf.Approximately(miny, NC)) miny = transform.anchorMin.y;
            if (Mathf.Approximately(maxx, NC)) maxx = transform.anchorMax.x;
            // Any anchor passed as NC keeps its current value; the others are written as given,
            // with no check that min stays at or below max.
            if (Mathf.Approximately(maxy, NC)) maxy = transform.anchorMax.y;

            // 値セット
            transform.anchorMin = new Vector2(minx, miny);
            // Both anchor vectors are written even when all four arguments were NC, in which case
            // the values are unchanged.
            transform.anchorMax = new Vector2(maxx, maxy);
        }

        /// <summary>
        /// The renderer's size in world units, as it is drawn under this transform
        /// </summary>
        public static Vector3 GetWorldSize(this Transform transform, Renderer renderer)
        {
            return renderer.bounds.size;
        }
        #endregion // METHOD END
    } // TransformUtil END
} // CyviLin.Util END
