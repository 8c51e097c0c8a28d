#!/usr/bin/env python3
"""make_uio.py: writes the game's binary .uio layouts and the zip archives that carry them.

A layout spec is a JSON file:
  {"width": 750, "height": 1334, "spots": [SPOT, ...]}
Each SPOT is an object; only "name" is required:
  "type"      "dummy" (default), "text", "box" or "control"
  "name"      unique spot name, looked up by the game (FindSpot, SetText, ChangeSpotTag ...)
  "parent"    name of the parent control (default "NONE_NAME": no parent)
  "group"     group name (default "NONE_NAME": no group)
  "pos", "size"   [x, y] and [width, height] in layout pixels, y grows downward
  "touch"     true sets the control's touch attribute (TouchSpot hits it)
  "text", "font_size", "text_align" (0 left, 1 centre, 2 right), "color" [r, g, b]   text spots
  "color"     [r, g, b] of a box
  "tags"      control tags: [{"spot": NAME, "id": 0, "first": 0, "last": 0}, ...]
  "keys"      key frames: [[frame, x, y, scale_x, scale_y, rotation, alpha, accel,
                            anim_attr, height_rate], ...] (scales and alpha per mille)
  also "attr", "anim_attr", "group_attr", "align", "loop", "tag_id", "last_id", "speed",
  "line" (text line advance), "sample" and "chip" [x, y, w, h] (dummy)
A spec of the form {"layouts": {"title_top.uio": LAYOUT, ...}} makes one zip holding them all; its
optional "textures": ["order_0.tga", ...] adds each name as a 1x1 white uncompressed 32-bit TGA (the
theme's texture sheets, which UIO image chips and scroll bars index by chip id).

Run (Python 3, standard library only):
  python3 make_uio.py spec.json out.uio            one layout (a zip when the spec has "layouts")
  python3 make_uio.py --zip out.zip a.uio b.tga    packs files; each entry is named by its file name

Every field is written in the order src/UIO/UIOScene.cs Load reads it, for version 991:
"UIO ", "VER " 991, file size, the string table (names, texts, one per line, ending in a zero
byte; every other field refers to it by index), "ENV " (size, 8 palette colours, no materials),
"SPOT" (count, then one record per spot). Integers are 4-byte big-endian.
"""
import json
import os
import struct
import sys
import zipfile

VERSION = 991
NONE = "NONE_NAME"
TAGS = {"dummy": b"DMMY", "text": b"TEXT", "box": b"BOX ", "control": b"CTRL"}


def i32(*values):
    return b"".join(struct.pack(">i", int(v)) for v in values)


def rgb(color):
    if len(color) != 3:
        raise ValueError("a colour is [r, g, b]: %r" % (color,))
    return bytes(int(c) for c in color)


class Strings:
    """The string table: each distinct string once, referred to by its index."""

    def __init__(self):
        self.index = {}

    def __call__(self, text):
        text = str(text)
        if any(c in text for c in "\r\n\0"):
            raise ValueError("no line break or zero in a string (use @n for a new line): %r" % text)
        if text not in self.index:
            self.index[text] = len(self.index)
        return self.index[text]

    def table(self):
        # Load splits the block on line breaks and needs one after the last entry too.
        return "".join(s + "\n" for s in self.index).encode("utf-8") + b"\0"


def key_frames(spot):
    keys = spot.get("keys", [])
    out = bytes([spot.get("loop", 0)]) + i32(len(keys))
    for key in keys:
        if len(key) != 10:
            raise ValueError("%s: a key frame has 10 numbers" % spot["name"])
        out += i32(*key)
    return out


def spot_record(spot, s):
    kind = spot.get("type", "dummy")
    if kind not in TAGS:
        raise ValueError("%s: unknown type %r" % (spot["name"], kind))
    x, y = spot.get("pos", [0, 0])
    w, h = spot.get("size", [0, 0])
    attr = spot.get("attr", 0) | (1 if spot.get("touch") else 0)
    # Common head: type tag, group, parent, name, attribute, animation and group attributes,
    # then the layout-align byte (version >= 990).
    out = TAGS[kind] + i32(s(spot.get("group", NONE)), s(spot.get("parent", NONE)),
                           s(spot["name"]), attr, spot.get("anim_attr", 0),
                           spot.get("group_attr", 0))
    out += bytes([spot.get("align", 1)])
    if kind == "control":
        tags = spot.get("tags", [])
        out += i32(spot.get("tag_id", 0), spot.get("last_id", 0), x, y, w, h, len(tags))
        for t in tags:
            out += i32(s(t["spot"]), t.get("id", 0), t.get("padding", 0), t.get("first", 0),
                       t.get("last", 0), t.get("attr", 0), t.get("next", 0), t.get("next_id", 0))
    else:
        out += i32(x, y, w, h)
        if kind == "dummy":
            # Sample name, chip rectangle, speed and no animation chips.
            out += i32(s(spot.get("sample", NONE)), *spot.get("chip", [0, 0, w, h])) + i32(0, 0)
        elif kind == "text":
            size = spot.get("font_size", 24)
            # Speed (0 shows the whole text at once), line advance, font size, align, and the
            # text width, which Load measures again.
            out += i32(spot.get("speed", 0), spot.get("line", size), size,
                       spot.get("text_align", 0), 0)
            out += rgb(spot.get("color", [255, 255, 255])) + i32(s(spot.get("text", "")))
        elif kind == "box":
            out += rgb(spot.get("color", [255, 255, 255]))
    return out + key_frames(spot)


def check(spots):
    names = [spot["name"] for spot in spots]
    for name in names:
        if names.count(name) > 1:
            raise ValueError("spot name used twice: %s" % name)
    for spot in spots:
        for t in spot.get("tags", []):
            if t["spot"] not in names:
                raise ValueError("%s: tag names a missing spot %s" % (spot["name"], t["spot"]))


def make_uio(layout):
    spots = layout.get("spots", [])
    check(spots)
    s = Strings()
    records = b"".join(spot_record(spot, s) for spot in spots)
    palette = layout.get("palette", [[0, 0, 0]] * 8)
    if len(palette) != 8:
        raise ValueError("the palette has 8 colours")
    body = (b"ENV " + i32(layout.get("width", 750), layout.get("height", 1334))
            + b"".join(rgb(c) for c in palette) + i32(0)
            + b"SPOT" + i32(len(spots)) + records)
    head = b"UIO VER " + i32(VERSION)
    table = s.table()
    size = len(head) + 4 + len(table) + len(body)
    return head + i32(size) + table + body


def tga_1x1():
    # Uncompressed true-colour (type 2), 1x1, 32 bits per pixel, one white BGRA pixel.
    return bytes([0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 1, 0, 32, 8]) + b"\xff\xff\xff\xff"


def write_zip(path, entries):
    # Plain deflated entries with sizes in the local headers, as Utils.Zip.Load reads them.
    with zipfile.ZipFile(path, "w") as z:
        for name, data in entries:
            info = zipfile.ZipInfo(name, date_time=(1980, 1, 1, 0, 0, 0))
            info.compress_type = zipfile.ZIP_DEFLATED
            z.writestr(info, data)


def main(args):
    if len(args) >= 3 and args[0] == "--zip":
        entries = []
        for path in args[2:]:
            with open(path, "rb") as f:
                entries.append((os.path.basename(path), f.read()))
        write_zip(args[1], entries)
    elif len(args) == 2:
        with open(args[0], encoding="utf-8") as f:
            spec = json.load(f)
        if "layouts" in spec:
            write_zip(args[1], [(n, make_uio(l)) for n, l in spec["layouts"].items()]
                      + [(n, tga_1x1()) for n in spec.get("textures", [])])
        else:
            with open(args[1], "wb") as f:
                f.write(make_uio(spec))
    else:
        sys.exit(__doc__)


if __name__ == "__main__":
    main(sys.argv[1:])
