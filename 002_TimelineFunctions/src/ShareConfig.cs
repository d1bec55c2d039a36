/*
 * Gives ShareManager the texture GameUtil builds from Logo at factor Scale, which defaults to 4.
 */
using UnityEngine;

public class ShareConfig : ConfigBehaviour {

    public Texture2D Logo;
    public int Scale = 4;

    public override void Configure() {
        Singleton<ShareManager>.Instance.Logo = GameUtil.CeateTexture_With_Scale(Logo, Scale);
    }
}
