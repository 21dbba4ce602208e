#!/bin/sh
# Stands in for the web browser (a host program) that InternetTools.OpenURL starts with a URL.
# It opens nothing: it appends the arguments it was given, one line per call, to the file named
# by BROWSER_STUB_LOG (default: browser-stub.log in $TMPDIR or /tmp). Point the default value of
# HKEY_CLASSES_ROOT\http\shell\open\command (Mono's emulated registry) at this file to use it.
printf '%s\n' "$*" >> "${BROWSER_STUB_LOG:-${TMPDIR:-/tmp}/browser-stub.log}"
