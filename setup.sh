#!/bin/sh
# Run as root: installs Mono (Windows Forms, xbuild) and Xvfb, and puts xbuild where the plug-in
# starts MSBuild (Mono maps C:\Windows\... to /Windows/... under MONO_IOMAP=all).
set -e
apt-get update -q
DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel mono-xbuild libmono-system-windows-forms4.0-cil xvfb xauth
mkdir -p /Windows/Microsoft.NET/Framework/v2.0.50727
ln -sf /usr/lib/mono/xbuild/14.0/bin/xbuild.exe /Windows/Microsoft.NET/Framework/v2.0.50727/MSBuild.exe
