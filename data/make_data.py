#!/usr/bin/env python3
"""make_data.py: remakes every binary data file from the plain sources beside it (Python 3, standard library only).

  data/uio/<name>.json   -> src/Resources/UIO/<name>.bytes       the archives the client loads with Resources.Load
  data/uio/<theme>.json  -> data/game_resources/uio/<theme>.zip  the theme archives csv/uio.csv lists (uio_file = theme)
  PLACEHOLDERS           -> data/game_resources/<path>           files Init downloads, holding only what the start reads:
      "bundle"      an asset bundle that lists nothing: an empty file (the engine stand-in's AssetBundle answers a
                    blank of the type asked for, a GameObject when the load names no type)
      "controller"  an asset bundle that lists one asset, named as the file, a RuntimeAnimatorController (a bundle is
                    a text file of "asset name<TAB>Unity type" lines: what a load that names no type answers)
      "png"         a 1x1 white PNG (the client decodes images it reads, so an image is never empty)
      "zip"         a zip archive holding one entry named as the file with ".psb" for ".zip" (emote/emote_<id>.zip
                    holds emote_<id>.psb, which CharaDetail.LoadEmote opens), the 4 bytes "PSB\0" (Utils.Zip.Load drops
                    empty entries); read through the encrypted cache

The CSVs under data/game_resources are plain text, kept as they are. Run: python3 data/make_data.py
"""
import io
import os
import struct
import subprocess
import sys
import zipfile
import zlib

DATA = os.path.dirname(os.path.abspath(__file__))
RESOURCES = os.path.join(DATA, "..", "src", "Resources", "UIO")
CDN = os.path.join(DATA, "game_resources")

RESOURCE_ARCHIVES = ["title", "loading", "dialog", "maintenance", "notice"]
THEME_ARCHIVES = ["top_ui", "storehouse", "menu", "script", "arrow", "order", "makefood_interior", "cooking", "profile", "gacha", "dance_start", "party", "dance", "performance", "levelup", "runwayroad", "chara_prof", "story", "gift", "loginbounus", "mission", "fashion", "friend", "message", "shop"]

PLACEHOLDERS = {
    # Init, always: the shared bundles (common_anim is read without a null check, MaterialData.LoadCharaCommonAnimCtrl;
    # both animation controllers are loaded with no type and cast, MaterialData.cs:1199, 1248).
    "AssetBundlesAnd/chara_anim/common_anim": "controller",
    "AssetBundlesAnd/chara_anim/face_anim": "controller",
    "AssetBundlesAnd/system/closet_field": "bundle",
    "AssetBundlesAnd/system/cooking_dish": "bundle",
    # Init, per chara.csv row: the small picture, the profile emote (prof_emote = chara_id); the free talk CSVs are plain.
    "chara_small/chara_small_1.png": "png",
    "chara_small/chara_small_2.png": "png",
    "chara_small/chara_small_3.png": "png",
    "emote/emote_1.zip": "zip",
    "emote/emote_2.zip": "zip",
    "emote/emote_3.zip": "zip",
    "chara_small/chara_small_10.png": "png",
    "emote/emote_10.zip": "zip",
    "chara_small/chara_small_4.png": "png",
    "emote/emote_4.zip": "zip",
    "chara_small/chara_small_5.png": "png",
    "emote/emote_5.zip": "zip",
    "chara_small/chara_small_6.png": "png",
    "emote/emote_6.zip": "zip",
    # Init, per chara_still.csv row: the list's thumbnail and the still itself (bg/bg<file_name>.jpg; the client's
    # image decoding reads a PNG whatever the name says); per chara_voice.csv row: the voice bundle.
    "chara_still/chara_still_1.png": "png",
    "bg/bg001.jpg": "png",
    "AssetBundlesAnd/story_voice/001_0001": "bundle",
    # Init, per avatar.csv row (the five default parts of the new player): the icon and the model bundle.
    "avatar_icon/avatar_1.png": "png",
    "AssetBundlesAnd/avatar/avatar_1": "bundle",
    "avatar_icon/avatar_2.png": "png",
    "AssetBundlesAnd/avatar/avatar_2": "bundle",
    "avatar_icon/avatar_3.png": "png",
    "AssetBundlesAnd/avatar/avatar_3": "bundle",
    "avatar_icon/avatar_4.png": "png",
    "AssetBundlesAnd/avatar/avatar_4": "bundle",
    "avatar_icon/avatar_5.png": "png",
    "AssetBundlesAnd/avatar/avatar_5": "bundle",
    # Init, per avatar.csv row on sale (two of each type: one the new player's money covers, one it does not).
    "avatar_icon/avatar_6.png": "png",
    "AssetBundlesAnd/avatar/avatar_6": "bundle",
    "avatar_icon/avatar_7.png": "png",
    "AssetBundlesAnd/avatar/avatar_7": "bundle",
    "avatar_icon/avatar_8.png": "png",
    "AssetBundlesAnd/avatar/avatar_8": "bundle",
    "avatar_icon/avatar_9.png": "png",
    "AssetBundlesAnd/avatar/avatar_9": "bundle",
    "avatar_icon/avatar_10.png": "png",
    "AssetBundlesAnd/avatar/avatar_10": "bundle",
    "avatar_icon/avatar_11.png": "png",
    "AssetBundlesAnd/avatar/avatar_11": "bundle",
    "avatar_icon/avatar_12.png": "png",
    "AssetBundlesAnd/avatar/avatar_12": "bundle",
    "avatar_icon/avatar_13.png": "png",
    "AssetBundlesAnd/avatar/avatar_13": "bundle",
    "avatar_icon/avatar_14.png": "png",
    "AssetBundlesAnd/avatar/avatar_14": "bundle",
    "avatar_icon/avatar_15.png": "png",
    "AssetBundlesAnd/avatar/avatar_15": "bundle",
    # Init, per common_icon.csv row: the icon (utility client_wait_icon_user = 1 is read at the start; dia_icon = 2, the
    # diamonds a story gives; money_icon = 3, coins in the gift box, the login bonus and missions).
    "common_icon/client_user.png": "png",
    "common_icon/dia.png": "png",
    "common_icon/money.png": "png",
    # Init, per loginbonus_prize.csv row: the day's event image (event_id, 0 too); its bg_id 001 is the still's bg/bg001.jpg.
    "login_bonus_image/login_bonus_event_0.png": "png",
    # Init, per interior.csv row (model_id = interior_id): the icon and the model bundle.
    "interior_icon/interior_1.png": "png",
    "AssetBundlesAnd/interior/interior_1": "bundle",
    "interior_icon/interior_2.png": "png",
    "AssetBundlesAnd/interior/interior_2": "bundle",
    "interior_icon/interior_3.png": "png",
    "AssetBundlesAnd/interior/interior_3": "bundle",
    "interior_icon/interior_4.png": "png",
    "AssetBundlesAnd/interior/interior_4": "bundle",
    "interior_icon/interior_5.png": "png",
    "AssetBundlesAnd/interior/interior_5": "bundle",
    "interior_icon/interior_6.png": "png",
    "AssetBundlesAnd/interior/interior_6": "bundle",
    "interior_icon/interior_7.png": "png",
    "AssetBundlesAnd/interior/interior_7": "bundle",
    "interior_icon/interior_8.png": "png",
    "AssetBundlesAnd/interior/interior_8": "bundle",
    "interior_icon/interior_9.png": "png",
    "AssetBundlesAnd/interior/interior_9": "bundle",
    "interior_icon/interior_10.png": "png",
    "AssetBundlesAnd/interior/interior_10": "bundle",
    "interior_icon/interior_11.png": "png",
    "AssetBundlesAnd/interior/interior_11": "bundle",
    # Init, per chara_model.csv row: the body, hair and face bundles (every row shares ids 1).
    "AssetBundlesAnd/chara_body/chara_body_1": "bundle",
    "AssetBundlesAnd/chara_hair/chara_hair_1": "bundle",
    "AssetBundlesAnd/chara_face/chara_face_1": "bundle",
    # Init, per food.csv row: the icon; per food_material.csv row: the icons before and after cooking.
    "food_icon/food_2001.png": "png",
    "food_icon/food_2002.png": "png",
    "food_icon/food_2003.png": "png",
    "food_before_icon/before_5011.png": "png",
    "food_after_icon/after_5011.png": "png",
    "food_before_icon/before_13007.png": "png",
    "food_after_icon/after_13007.png": "png",
    "food_before_icon/before_5012.png": "png",
    "food_after_icon/after_5012.png": "png",
    # Init, per client.csv row: the wait icon; per kitchen.csv row: the icon.
    "client_wait_icon/client_wait_icon_1.png": "png",
    "client_wait_icon/client_wait_icon_70000.png": "png",
    "kitchen_icon/kitchen_icon_1.png": "png",
    "kitchen_icon/kitchen_icon_2.png": "png",
    # Init, per storage_group.csv row: the tab icon.
    "storage_group_icon/group_1.png": "png",
    "storage_group_icon/group_2.png": "png",
    # Init, while the tutorial runs: the header images of the tutorial gacha (gacha id 0).
    "gacha_header/gacha_0_bg.png": "png",
    "gacha_header/gacha_0_chara_1.png": "png",
    "gacha_header/gacha_0_chara_2.png": "png",
    "gacha_header/gacha_0_chara_3.png": "png",
    "gacha_header/gacha_0_ef.png": "png",
    "gacha_header/gacha_0_logo.png": "png",
    "gacha_header/gacha_0_SR.png": "png",
    # Init, per gacha_goods.csv gacha_id: the header images (gacha 1).
    "gacha_header/gacha_1_bg.png": "png",
    "gacha_header/gacha_1_chara_1.png": "png",
    "gacha_header/gacha_1_chara_2.png": "png",
    "gacha_header/gacha_1_chara_3.png": "png",
    "gacha_header/gacha_1_ef.png": "png",
    "gacha_header/gacha_1_logo.png": "png",
    "gacha_header/gacha_1_SR.png": "png",
    # Init, per card.csv row: the small, large, cut-in and icon pictures (the grow CSVs are plain); dance_id 0
    # is the shared dance_anim_default bundle.
    "card_small/card_small_1.png": "png",
    "card_large/card_large_1.png": "png",
    "card_cutin/cutin_1.png": "png",
    "card_icon/card_icon_1.png": "png",
    "card_small/card_small_2.png": "png",
    "card_large/card_large_2.png": "png",
    "card_cutin/cutin_2.png": "png",
    "card_icon/card_icon_2.png": "png",
    "card_small/card_small_3.png": "png",
    "card_large/card_large_3.png": "png",
    "card_cutin/cutin_3.png": "png",
    "card_icon/card_icon_3.png": "png",
    "card_small/card_small_4.png": "png",
    "card_large/card_large_4.png": "png",
    "card_cutin/cutin_4.png": "png",
    "card_icon/card_icon_4.png": "png",
    "card_small/card_small_5.png": "png",
    "card_large/card_large_5.png": "png",
    "card_cutin/cutin_5.png": "png",
    "card_icon/card_icon_5.png": "png",
    "AssetBundlesAnd/chara_anim/dance_anim_default": "controller",
    # Init, per dance_music.csv row: the dance's BGM bundle (dance_bgm).
    "AssetBundlesAnd/bgm/bgm_201": "bundle",
    # Init, per friend_tab.csv row: the tab's icon (tabs 1-7: friends, requests to me, my requests, recommended,
    # search, visitors, visited).
    "friend_tab_icon/tab_1.png": "png",
    "friend_tab_icon/tab_2.png": "png",
    "friend_tab_icon/tab_3.png": "png",
    "friend_tab_icon/tab_4.png": "png",
    "friend_tab_icon/tab_5.png": "png",
    "friend_tab_icon/tab_6.png": "png",
    "friend_tab_icon/tab_7.png": "png",
}


def png_1x1():
    def chunk(kind, body):
        return struct.pack(">I", len(body)) + kind + body + struct.pack(">I", zlib.crc32(kind + body))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", 1, 1, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(b"\x00\xff\xff\xff\xff")) + chunk(b"IEND", b""))


def zip_one(name, data):
    out = io.BytesIO()
    with zipfile.ZipFile(out, "w") as z:
        z.writestr(zipfile.ZipInfo(name, date_time=(1980, 1, 1, 0, 0, 0)), data)
    return out.getvalue()


CONTENT = {
    "bundle": lambda path: b"",
    "controller": lambda path: (os.path.basename(path) + "\tRuntimeAnimatorController\n").encode(),
    "png": lambda path: png_1x1(),
    "zip": lambda path: zip_one(os.path.basename(path)[:-len(".zip")] + ".psb", b"PSB\0"),
}


def main():
    make_uio = os.path.join(DATA, "uio", "make_uio.py")
    os.makedirs(RESOURCES, exist_ok=True)
    os.makedirs(os.path.join(CDN, "uio"), exist_ok=True)
    for name in RESOURCE_ARCHIVES:
        subprocess.check_call([sys.executable, make_uio, os.path.join(DATA, "uio", name + ".json"),
                               os.path.join(RESOURCES, name + ".bytes")])
    for theme in THEME_ARCHIVES:
        subprocess.check_call([sys.executable, make_uio, os.path.join(DATA, "uio", theme + ".json"),
                               os.path.join(CDN, "uio", theme + ".zip")])
    for path, kind in sorted(PLACEHOLDERS.items()):
        target = os.path.join(CDN, path)
        os.makedirs(os.path.dirname(target), exist_ok=True)
        with open(target, "wb") as f:
            f.write(CONTENT[kind](path))


if __name__ == "__main__":
    main()
