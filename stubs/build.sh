#!/bin/sh
# Builds the stand-ins for Windows libraries (stubs/win32/*.so, loaded by Mono for winmm.dll and
# user32.dll) and makes the FFmpeg stand-in stubs/ffmpeg/ffmpeg.exe executable.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o win32/libwinmm.so win32/winmm.c -lpthread
gcc -shared -fPIC -O2 -Wall -o win32/libuser32.so win32/user32.c -lX11 -lXfixes -ldl -lpthread
chmod +x ffmpeg/ffmpeg.exe
