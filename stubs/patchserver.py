#!/usr/bin/env python3
"""Stand-in for the game's patch server and for the maker's SDK that builds its files.

build: lays out a server tree from folders of content, as shared/patch-protocol.md describes:
  Patches.xml; per patch <Name><Version>/ with the manifest (<Name>Files.xml), its .sig (MD5 in
  hex) and every file zipped alone as <relative path>.zip; Armas/, the region files and the notes
  pages at the top. Each Launcher and Client version also carries one file of its own
  (Launcher\\Version.txt, Stonehold\\Config\\Version.ini) holding its version, so versions differ.
serve: serves a tree on 127.0.0.1 with python's http.server.
"""
import argparse
import hashlib
import http.server
import os
import re
import shutil
import sys
import zipfile
import zlib
from functools import partial
from xml.sax.saxutils import quoteattr

# The launcher's own run-time files, which its manifest never lists (cGlobals.aIgnoreList).
IGNORE = [re.compile(p) for p in (r"^Launcher\\launcher\.log$", r"^Launcher\\launcher\.log.1$", r"(Launcher\\)(\w+_Temp).(exe)")]


def crc32(path):
    crc = 0
    with open(path, "rb") as f:
        for chunk in iter(lambda: f.read(65536), b""):
            crc = zlib.crc32(chunk, crc)
    return "%08X" % (crc & 0xFFFFFFFF)


def collect(folder, prefix=""):
    """(name relative to the install root with '\\', path) of every file below folder."""
    files = []
    for top, _, names in os.walk(folder):
        for name in names:
            path = os.path.join(top, name)
            rel = prefix + os.path.relpath(path, folder).replace(os.sep, "\\")
            if not any(p.search(rel) for p in IGNORE):
                files.append((rel, path))
    return sorted(files)


def build_patch(out, name, version, files, extra_name, extra_text):
    folder = os.path.join(out, name + version)
    os.makedirs(folder, exist_ok=True)
    extra = os.path.join(out, ".extra", name + version)
    os.makedirs(extra, exist_ok=True)
    extra_path = os.path.join(extra, os.path.basename(extra_name.replace("\\", "/")))
    with open(extra_path, "w") as f:
        f.write(extra_text)
    entries = []
    for rel, path in [f for f in files if f[0] != extra_name] + [(extra_name, extra_path)]:
        zip_path = os.path.join(folder, rel.replace("\\", "/") + ".zip")
        os.makedirs(os.path.dirname(zip_path), exist_ok=True)
        with zipfile.ZipFile(zip_path, "w", zipfile.ZIP_DEFLATED) as z:
            z.write(path, os.path.basename(rel.replace("\\", "/")))
        entries.append('  <File Name=%s CRC="%s" Size="%d" DownloadSize="%d"/>'
                       % (quoteattr(rel), crc32(path), os.path.getsize(path), os.path.getsize(zip_path)))
    manifest = '<?xml version="1.0" encoding="utf-8"?>\n<Manifest Name="%s" Version="%s">\n%s\n</Manifest>\n' % (name, version, "\n".join(entries))
    manifest_path = os.path.join(folder, name + "Files.xml")
    with open(manifest_path, "w", newline="\n") as f:
        f.write(manifest)
    with open(manifest_path + ".sig", "w") as f:
        f.write(hashlib.md5(manifest.encode("utf-8")).hexdigest())


def build(a):
    if os.path.isdir(a.out):
        shutil.rmtree(a.out)
    os.makedirs(a.out)
    patches = [("Launcher", a.launcher_version), ("Client", a.client_version)]
    build_patch(a.out, "Launcher", a.launcher_version, collect(a.launcher, "Launcher\\"),
                "Launcher\\Version.txt", a.launcher_version)
    client = collect(a.client)
    for version in {a.client_version, a.background_version} - {None}:
        build_patch(a.out, "Client", version, client, "Stonehold\\Config\\Version.ini", "[Version]\nVersion=%s\n" % version)
    if a.background_version:
        patches.append(("Background", a.background_version))
    with open(os.path.join(a.out, "Patches.xml"), "w") as f:
        f.write("<Patches>\n%s\n</Patches>\n" % "\n".join('  <Patch Name="%s" Version="%s"/>' % p for p in patches))
    for rel, path in collect(a.server_files):
        target = os.path.join(a.out, rel.replace("\\", "/"))
        os.makedirs(os.path.dirname(target), exist_ok=True)
        shutil.copy(path, target)
    print("built", a.out, patches)


class QuietHandler(http.server.SimpleHTTPRequestHandler):
    def log_message(self, fmt, *args):
        sys.stderr.write("%s %s\n" % (self.address_string(), fmt % args))


def serve(a):
    handler = partial(QuietHandler, directory=a.dir)
    with http.server.ThreadingHTTPServer(("127.0.0.1", a.port), handler) as server:
        print("serving", a.dir, "on 127.0.0.1:%d" % server.server_address[1], flush=True)
        server.serve_forever()


def main():
    parser = argparse.ArgumentParser(description=__doc__)
    sub = parser.add_subparsers(dest="command", required=True)
    b = sub.add_parser("build")
    b.add_argument("out")
    b.add_argument("--launcher", required=True, help="the launcher's folder as installed")
    b.add_argument("--client", required=True, help="the client's files below the install root")
    b.add_argument("--server-files", required=True, help="files served at the top (Armas, region files, notes)")
    b.add_argument("--launcher-version", default="1.0.0.2")
    b.add_argument("--client-version", default="1.0.0.1")
    b.add_argument("--background-version")
    s = sub.add_parser("serve")
    s.add_argument("dir")
    s.add_argument("--port", type=int, default=8123)
    a = parser.parse_args()
    build(a) if a.command == "build" else serve(a)


if __name__ == "__main__":
    main()
