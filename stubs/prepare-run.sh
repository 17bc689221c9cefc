#!/usr/bin/env bash
# Prepares a local run of DSA against the stand-ins, in a run folder:
#   <run>/log/Test Data/  the sample Download Center catalog (data/catalog), which a beta build reads
#                         instead of the vendor's servers, with the sizes and MD5 hashes of the files below
#   <run>/web/<host>/...  what the web stand-in (WebStandIn.exe) serves: the driver files and the DSA
#                         installer, made of the stand-in installer (StandInInstaller.exe), plain, zipped,
#                         or padded to 4 MB
# and writes into Mono's registry (MONO_REGISTRY_PATH, when set, names its folder) the Windows facts the
# programs read (.NET Framework release, installed DSA version, Windows release) and the log directory
# setting <run>/log.
#
#   stubs/prepare-run.sh <run folder>        (after dotnet build DSA.sln)
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out="$(dirname "$here")/out"
run=$(mkdir -p "$1" && cd "$1" && pwd)
log="$run/log"
mirror="$run/web/downloadmirror.vendor.example"
installer="$out/StandInInstaller.exe"
[ -f "$installer" ] || { echo "build first: $installer is missing" >&2; exit 1; }

mkdir -p "$log/Test Data" "$mirror"/{29001,29002,29003,29004,29006,dsa}
cp "$installer" "$mirror/dsa/Intel-Driver-and-Support-Assistant-Installer.exe"
cp "$installer" "$mirror/29003/lan_win7_64.exe"
cp "$installer" "$mirror/29004/bt_win10_64.exe"
cp "$installer" "$mirror/29006/lan_win10_64.exe"
# a larger file, so that a download's progress can be seen
cp "$installer" "$mirror/29001/gfx_win10_64.exe"
head -c $((4 * 1024 * 1024)) /dev/zero >> "$mirror/29001/gfx_win10_64.exe"
rm -rf "$run/zip" "$mirror/29002/wifi_win10_64.zip"
mkdir -p "$run/zip"
cp "$installer" "$run/zip/Setup.exe"
csharp -r:System.IO.Compression.FileSystem -e "System.IO.Compression.ZipFile.CreateFromDirectory(\"$run/zip\", \"$mirror/29002/wifi_win10_64.zip\");"
rm -rf "$run/zip"

# the catalog, with the served files' sizes and hashes
for file in "$here"/data/catalog/*; do
    content=$(cat "$file")
    for token in $(grep -o '{{[A-Z0-9]*:[^}]*}}' "$file" | sort -u); do
        kind=${token:2:3}
        path="$run/web/$(echo "$token" | sed 's/^{{[A-Z0-9]*:\(.*\)}}$/\1/')"
        if [ "$kind" = "MD5" ]; then value=$(md5sum "$path" | cut -d' ' -f1); else value=$(stat -c %s "$path"); fi
        content=${content//"$token"/$value}
    done
    printf '%s\n' "$content" > "$log/Test Data/$(basename "$file")"
done

csharp -e "
using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\"))
    key.SetValue(\"Release\", 528040, Microsoft.Win32.RegistryValueKind.DWord);
using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\"))
    key.SetValue(\"CurrentMajorVersionNumber\", 10, Microsoft.Win32.RegistryValueKind.DWord);
using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Intel\\Driver and Support Assistant\"))
    key.SetValue(\"Version\", \"19.8.34.2\");
using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\Intel\\Driver and Support Assistant\\Settings\"))
    key.SetValue(\"LoggingDirectory\", \"$log\");
"
echo "prepared $run"
