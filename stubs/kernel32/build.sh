#!/bin/sh
# Builds the native stand-in for kernel32.dll into bin/ (Mono finds it through the dllmap
# <dllmap dll="kernel32.dll" target="libkernel32stub.so"/> in the programs' .config files).
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/../../bin"
gcc -shared -fPIC -O2 -Wall -o "$here/../../bin/libkernel32stub.so" "$here/kernel32.c"
