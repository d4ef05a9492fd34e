#!/usr/bin/env bash
# Builds the web application, then serves the repo root on http://127.0.0.1:PORT/ (8080 by default):
# nginx hands every request over FastCGI to fastcgi-mono-server4. Both end when this script ends.
set -e
root=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
cd "$root"
dotnet build 002_WebSign
dotnet build 003_WebSignDB
[ -f Signatures.mdb ] || sqlite3 Signatures.mdb < Signatures.sql
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
cat > "$run/nginx.conf" <<CONF
daemon off;
user $(id -un);
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	server {
		listen 127.0.0.1:$port;
		root $root;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass unix:$run/fastcgi.sock;
		}
	}
}
CONF
fastcgi-mono-server4 --applications=/:"$root" --socket=unix:"$run/fastcgi.sock" &
nginx -c "$run/nginx.conf" -p "$run" &
wait
